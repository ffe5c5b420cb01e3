using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melretro.SQLsafe.Common.Win32
{
	internal static class odbc32
	{
        #region Private constants
        private const string SQL_DRIVER_STR = "DRIVER=SQL SERVER";
        
		// ODBC defines
		private const short SQL_SUCCESS = 0;
		private const short SQL_SUCCESS_WITH_INFO = 1;
        private const short SQL_HANDLE_ENV = 1;
		private const short SQL_HANDLE_DBC = 2;
        private	const int SQL_ATTR_ODBC_VERSION = 200;
		private	const int SQL_OV_ODBC3 = 3;
		private	const short SQL_NEED_DATA = 99;
        // Max length of result buffer
        private const short DEFAULT_RESULT_SIZE = 1024;
        private const string START_STR = "{";
        private const string END_STR = "}";

	
		// ODBC allocate handle function
		// See more: http://msdn2.microsoft.com/en-us/library/ms712455(VS.85).aspx
        // SQLAllocHandle takes (number, intptr, reference intptr) 
        // 1st param - short for handle type, (see #define SQL_HANDLE_ENV & # define SQL_HANDLE_DBC)
        // 2nd param - intPtr to the Environment or connection handle you want to allocate
        // 3rd param - reference Environment or connection handle you want to allocate, it returns a handle which you need
		[DllImport("odbc32.dll")]
		static private extern short SQLAllocHandle(short handleType,
			IntPtr inputHandle,
			out IntPtr outputHandlePtr);	

        // Sets ODBC version
		[DllImport("odbc32.dll")]
		static private extern short SQLSetEnvAttr(IntPtr environmentHandle,
			int attribute,
			IntPtr valuePtr,
			int stringLength);

        // frees the odbc environment.  
		[DllImport("odbc32.dll")]
		static private extern short SQLFreeHandle(short hType,	IntPtr Handle);			

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        private static extern short SQLBrowseConnect(
            IntPtr handleConnection,
            StringBuilder inConnection,
            short stringLength,
            StringBuilder outConnection,
            short bufferLength,
            out short stringLength2Ptr);

        [DllImport("odbc32.dll")]
        private static extern short SQLDisconnect(IntPtr handleConnection);
        #endregion // private constants

        /// <summary>
        /// Gets all SQL servers from local domain
        /// </summary>
        /// <returns>A list of SQL server names</returns>
        public static string[] GetSQLServers()
        {
            return RetrieveInformation(SQL_DRIVER_STR);
        }

        /// <summary>
        /// Gets all SQL servers from specified connection parameters
        /// </summary>
        /// <param name="InputParam"> Specified driver to search for SQL Servers from</param>
        /// <returns>A list of SQL server names</returns>
        private static string[] RetrieveInformation(string InputParam)
        {
            // Define variables and initialize them
            IntPtr lpenvironmentHandle = IntPtr.Zero;
            IntPtr lpdbDriverHandle = IntPtr.Zero;

            StringBuilder lpInConnectionString = new StringBuilder(InputParam);
            short lpInConnectionLength = (short)lpInConnectionString.Length;

            // A 32767-character buffer matches the short.MaxValue passed to SQLBrowseConnect as
            // the buffer length, since ODBC lengths here are shorts.
            StringBuilder lpOutConnectionString = new StringBuilder(short.MaxValue);
            short lpOutConnectionLength = 0;


            // Initialize ODBC
            try
            {
                // Initialize the ODBC environment 
                if (IsError(SQLAllocHandle(SQL_HANDLE_ENV, lpenvironmentHandle, out lpenvironmentHandle)))
                    return null;

                // Set the ODBC version environment attribute
                if (IsError(SQLSetEnvAttr(lpenvironmentHandle, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0)))
                    return null;

                // Allocate connection handle 
                if (IsError(SQLAllocHandle(SQL_HANDLE_DBC, lpenvironmentHandle, out lpdbDriverHandle)))
                    return null;

                // Make the call
                SQLBrowseConnect(lpdbDriverHandle, lpInConnectionString, lpInConnectionLength, lpOutConnectionString, short.MaxValue, out lpOutConnectionLength);
                SQLDisconnect(lpdbDriverHandle);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; the caller sees null or a partial result,
                // never an exception.
                ExceptionLogger.Log(string.Format("odbc32.RetrieveInformation({0})", InputParam), ex);
            }

            finally
            {
                // The connection handle is freed before the environment it was allocated from.
                FreeConnection(lpdbDriverHandle);
                if (IntPtr.Zero != lpenvironmentHandle)
                    SQLFreeHandle(SQL_HANDLE_ENV, lpenvironmentHandle);
            }

            // Parse results
            // if i got a result, Parse the SQLChars
            if (lpOutConnectionString.ToString() != "")
            {
                return ParseSQLOutConnection(lpOutConnectionString.ToString());
            }

            return null;

        }
        #region helper methods
        private static bool IsError(short err)
        {
            return ((SQL_SUCCESS != err) && (SQL_SUCCESS_WITH_INFO != err));	
        }

        // Get only the list of servers between the {} brackets, use IndexOf

        // Parse the outconnection string
        private static string[] ParseSQLOutConnection(string outConnection)
        {
            // Find index of list of SQL servers
            int index = outConnection.IndexOf(START_STR) + 1;
            // Takes the text between the first "{" and the first "}" that follows, for example
            // "SERVER:Server={A,B};UID:Login ID=?" gives A and B. If either bracket is missing,
            // the result is an empty array.
            int length = outConnection.IndexOf(END_STR) - index;

            if (index > 0 && length > 0)
                outConnection = outConnection.Substring(index, length);
            else
                outConnection = string.Empty;
            return outConnection.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

		private static void FreeConnection(IntPtr handleToFree)
		{
            // Zero handles are skipped, so partially failed setup can be freed safely in any
            // state.
            if (IntPtr.Zero != handleToFree)
				SQLFreeHandle(SQL_HANDLE_DBC, handleToFree);	
		}

        #endregion // helper methods
    }
}
