/*
 * Appends each message as a line to a text file in the application's base directory, creating the
 * file on first use.
 */
using System;
using System.IO;
using System.Windows;

namespace telmeria
{
    class debug_output
    {
        public void write_debug(string msg)
        {
            // Each call reopens and closes the file, and write errors are not caught here.
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\jalmetec_debug.txt";
            if (!File.Exists(path))
            {
                // Create a file to write to.
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.WriteLine(msg);
                }
            }
            
            else
            {
                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(msg);
                }
            }
        }
    }

    
}
