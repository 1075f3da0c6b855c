// A small working replacement of the gs SDK's logger: it prints with the class's name.
using System;

namespace gs.log {
    public class Logger {
        private readonly string _name;

        public Logger(string name) {
            _name = name;
        }

        public void Error(string message) {
            Console.WriteLine(_name + " error: " + message);
        }
    }

    public static class LoggerFactory {
        public static Logger GetLogger<T>() {
            return new Logger(typeof(T).Name);
        }
    }
}
