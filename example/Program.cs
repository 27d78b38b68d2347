// The host: starts the game at a scene and runs the command line's simulated touches, keys and waits.
using System;

namespace Friends.Example {
    public static class Program {
        public static int Main(string[] args) {
            try {
                Host.Run(args, Console.Out);
                return 0;
            } catch (ArgumentException e) {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: [scene] [tap X Y | drag X1 Y1 X2 Y2 [frames] | down X Y | move X Y | up | key escape | wait SECONDS | dump] ... [--theme NAME] [--host NAME --guest NAME]");
                return 2;
            }
        }
    }
}
