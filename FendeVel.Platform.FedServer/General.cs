using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// Static class for general utilities for this library
	/// </summary>
	public static class General
	{
		public const string CompanyPath = "FendeVel";
		public const string ProductPath = "FedServer";

		/// <summary>
		/// Get the product folder below the specified special folder,
		/// creating it when it does not exist
		/// </summary>
		public static string GetSpecialFolder(Environment.SpecialFolder eFolder)
		{
			// Example: <folder>\FendeVel\FedServer. CreateDirectory also creates missing
			// intermediate folders.
			string filename = string.Format( "{0}\\{1}\\{2}", 
				System.Environment.GetFolderPath( eFolder ), 
				CompanyPath, ProductPath );
			if( !Directory.Exists(filename) )
			{
					Directory.CreateDirectory( filename );
			}
			return filename;
		}


		/// <summary>
        /// Formats GARRETRA IOM error messages (ie. Cannot create value atom.
        /// ERROR:Datasource prod_local_center not defined. ERROR:Datasource
        /// prod_local_center not defined. ERROR: Error in the SQLTABLES call.)
        /// 
        /// Splits by errors:.
        /// Captures and formats the connection constructor string.
        /// Keeps the message separated.
        /// </summary>
        public static string CleanupErrorMessage(string errorMsg)
        {
            List<string> messages = new List<string>();
            // "ERROR:" is listed before "ERROR" so Split, which takes the first matching
            // separator, removes the colon with the word.
            string[] delimiters = { ". ", "ERROR:", "ERROR", ".)" };
            // A null message throws. Empty pieces, such as between ". " and an immediately
            // following "ERROR:", are dropped.
            string[] splitErrors = errorMsg.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in splitErrors)
            {
                string tempLine = line.Replace("ERROR:", " ");
                tempLine = tempLine.Replace("ERROR", " ");

                int errorIndex = tempLine.IndexOf("Error");
                // Text longer than 17 characters before a capitalised "Error" is split off as its
                // own message.
                if (errorIndex > 17)
                {
                    string connectionStr = tempLine.Substring(0, errorIndex);
                    connectionStr = connectionStr.Replace(".)", " ");
                    connectionStr = connectionStr.Replace('(', ' ');
                    connectionStr = connectionStr.Replace(')', ' ');
                    messages.Add(connectionStr.Trim());
                    tempLine = tempLine.Substring(errorIndex);
                }

                tempLine = tempLine.Replace(".)", " ");
                tempLine = tempLine.Replace('(', ' ');
                tempLine = tempLine.Replace(')', ' ');
                messages.Add(tempLine.Trim());
            }

            int count = 0;
            StringBuilder exceptionError = new StringBuilder();
            foreach (string message in messages)
            {
                // Messages of four characters or fewer are appended with no separator.
                if (message.Length > 4 && exceptionError.Length > 0)
                {
                    if (char.IsLetter(exceptionError[exceptionError.Length - 1]))
                    {
                        exceptionError.Append('.');
                    }

                    // Short messages join with a space; longer ones start a new line, and the
                    // first long one is preceded by a blank line.
                    if (message.Length < 17)
                    {
                        exceptionError.Append(' ');
                    }
                    else
                    {
                        exceptionError.Append(Environment.NewLine);
                        if (count == 0)
                        {
                            exceptionError.Append(Environment.NewLine);
                        }

                        count++;
                    }
                }

                exceptionError.Append(message);
            }

            // Example: "Cannot create value atom. ERROR:Datasource x not defined." becomes "Cannot
            // create value atom." followed by a blank line and "Datasource x not defined.".
            return exceptionError.ToString();
        }

	}
}
