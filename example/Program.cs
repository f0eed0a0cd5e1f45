// Starts the program on the console device: the storage folder is the first argument, else the
// current folder, and the commands come from standard input.
Android.Runtime.Device.Run(new LRC.MainActivity(), args.Length > 0 ? args[0] : ".", System.Console.In);
