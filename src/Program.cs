using Battlepaths.Util;
using System;
using System.IO;
using System.Text;

namespace Battlepaths
{
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        private const bool showCallStack_ = true;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The data files are opened relative to the working directory; they ship beside the executable.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
#if !DEBUG
            try
#endif
            {
                using (Game1 game = new Game1())
                {                    
                    game.Run();
                }
            }
#if !DEBUG
            catch (Exception ex)
            {                
                WriteErrorLog(ex);
            }
#endif
        }      
  
        static void WriteErrorLog(Exception e)
        {
            var file = "bplog.txt";

            if (File.Exists(file))
                File.Delete(file);

            using (FileStream fs = File.Create(file))
            {                
                // First, save the standard output.
                Byte[] title = (new UTF8Encoding(true)).GetBytes(e.Message);
                fs.Write(title, 0, title.Length);

                var exMessage = String.Format("\nException: {0}", e.Message);
                var exStackTrace = String.Format("\nStack Trace:\n{0}", e.StackTrace);

                Byte[] exMessageBytes = (new UTF8Encoding(true)).GetBytes(exMessage);
                Byte[] exStackTraceBytes = (new UTF8Encoding(true)).GetBytes(exStackTrace);
                fs.Write(exMessageBytes, 0, exMessageBytes.Length);
                fs.Write(exStackTraceBytes, 0, exStackTraceBytes.Length);
            }

        }

    }
}
