/*
 * Declares a callback that takes an integer text position, plus four playback states.
 */
namespace LRC
{
    public delegate void AudioEventAction(int textpos);

    public enum PlayerState { Stopped, Playing, Paused, FastForward }
}
