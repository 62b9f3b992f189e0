/*
LIBRARY:   Debug
VERSION:   1.0.0

FUNCTIONS:

-> NEW ( ?name )
   Creates a new debugger object.  The optional name argument supplies an output text file!
   NOTE:  This text file is very useful as a permanent record when testing an application!

-> ~DESTRUCTOR ( )
   Destroys the debugger and flushes all data.

-> IsRecording
   Returns TRUE if the recorder is active.

-> AppendNumber ( size, number )
   Appends an integer value with padding to the output file (if supplied)!

-> AppendNumber ( size, number, precisison )
   Appends a fractional value with padding to the output file (if supplied)!

-> AppendText ( text )
   Appends the text to the output file (if supplied)!

-> AppendFile ( name )
   Loads a file and appends its text to the output file (if supplied)!

-> EndOfLine ( )
   Starts a new line in the output file (if supplied)!

-> EndOfData ( )
   Ends the debugging code and closes the output file!

-> Exception ( text )
   Throws a XCEPTION using the user supplied text!

NOTES:

This debugger class can be used to monitor the progress of an application.  The class
has a constructor that may accept a file name!  When the file name is present a PERMANENT
record is kept on file until all data output is written to disk (which is done with a call
to the EndOfData method or when this class object is terminated).
*/

using System;
using System.Text;
using System.Globalization;
using System.IO;

namespace Library
{
   /// <summary>
   /// This library document describes the debugging tools in detail!
   /// </summary>
   public class Debug
   {
      // OUR DATA SETS ...

      private int          state;     // TRACKING STATUS
      /// <summary>
      /// Null while not recording; set only when state is 1, so any use of it must sit behind a
      /// state check.
      /// </summary>
      private FileStream   f_out;     // OUTPUT FILE

      /// <summary>
      /// Creates a NEW OBJECT ... use this CONSTRUCTOR when FILE recording is NOT desired!
      /// </summary>
      public Debug ( ) { state = 0; f_out = null; }

      /// <summary>
      /// Creates a NEW OBJECT ... use this CONSTRUCTOR when FILE recording is WANTED!
      /// </summary>
      /// <param name="name"></param>
      public Debug ( String name )
      { // ( CONSTRUCTOR )
         // A null name throws here before any file is touched; a name of only spaces falls through
         // to the non-recording branch.
         String file_name = name.Trim ( );

         if ( file_name.Length > 0 )
         {
            // FileMode.Create truncates an existing log of the same name, so each recording object
            // starts with an empty file.
            state = 1; f_out = new FileStream ( file_name, FileMode.Create, FileAccess.Write );
         }
         else
         { // ( NOT RECORDING )
            state = 0; f_out = null;
         }
      }
      /// <summary>
      /// Destroys the OBJECT ... IF it is not previously destroyed!  This function also
      /// flushes the data and closes the log file (when present).
      /// </summary>
      ~Debug ( ) { EndOfData ( ); }

      // WHEN THIS ROUTINE RETURNS TRUE THE TRACK FUNCTIONS ARE ACTIVE!
      public bool IsRecording { get { if ( state != 0 ) return true; else return false; } }

      // USED TO APPEND A NUMBER TO THE OUTPUT FILE ...
      public void AppendNumber ( int size, int number )
      {
         // PadLeft never truncates; a number wider than size is written in full, so size is a
         // minimum width.
         if ( state > 0)Write ( number.ToString().PadLeft(size,' ') );
      }
      public void AppendNumber(int size, decimal number, int precision)
      {
         if (state > 0)
         {
            // A fresh NumberFormatInfo uses invariant separators, so 1234.5m at precision 2 gives
            // "1,234.50" regardless of machine culture.
            NumberFormatInfo formatter = new NumberFormatInfo();
            formatter.NumberDecimalDigits = precision;
            Write(number.ToString("N", formatter).PadLeft(size, ' '));
         }
      }

      // USED TO APPEND TEXT TO THE OUTPUT FILE IF PRESENT ...
      public void AppendText ( String text )
      { 
         if ( state > 0) Write ( text );
      }
      
      /// <summary>
      /// A missing or blank file name is ignored silently, and a null name throws only while
      /// recording.
      /// </summary>
      public void AppendFile(String name)
      {
         if (state > 0)
         {
            String input_name = name.Trim();
            if (input_name.Length > 0)
            {
               if (File.Exists(input_name))
               {
                  FileStream FileInput = new FileStream(input_name, FileMode.Open, System.IO.FileAccess.Read);
                  // The cast limits the copied file to int range; larger files do not fit this
                  // single buffer.
                  int size = (int)FileInput.Length;
                  Byte[] input_data = new Byte[size];
                  // One Read call is trusted to fill the buffer; the return count is not checked.
                  FileInput.Read(input_data, 0, size);
                  FileInput.Close();
                  UTF8Encoding encoder = new UTF8Encoding();
                  // Bytes are decoded as UTF-8 and written back as UTF-8, so a UTF-8 source file
                  // is copied unchanged.
                  Write(encoder.GetString(input_data, 0, size));
               }
            }
         }
      }

      // PLACES A NEW LINE IN THE OUTPUT DATA STREAM!
      public void EndOfLine ( )
      {
         if ( state > 0 ) Write ( "\r\n" );
      }

      // PERFORMS ALL POST DATA COLLECTION MANAGEMENT ... FLUSH TO DISK,
      // CLOSE DATA SETS, ETCETERA ...
      public void EndOfData ( )
      {
         // Clearing state afterwards makes repeat calls, including the one from the finalizer, do
         // nothing.
         int stat = state;
         if ( stat > 0 )
         { 
            // ( CLOSE THE OUTPUT FILE )

#pragma warning disable
            if (stat == 1) f_out.Close();
#pragma warning restore
            state = 0;
            f_out = null;
         }
      } // EndOfData

      // ALLOWS THE APPLICATION PROGRAMMER TO THROW AN EXCEPTION
      // USING THE USER'S SUPPLIED TEXT MESSAGE!
      public void Exception ( String text )
      { 
         // The message is logged and the file closed before the throw, so the record survives even
         // if the exception ends the program.
         EndOfLine ( ); EndOfLine ( ); AppendText ( "EXCEPTION:  " + text );
         EndOfLine ( ); EndOfData ( );
         throw new System.Exception ( text );
      }

      // USED TO WRITE TEXT DATA TO THE OUTPUT FILE!
      private void Write ( String text )
      {
         // Only state 1 writes; every public append checks state first, so after EndOfData all
         // output is dropped.
         int stat = state;
         if ( stat != 1 ) return;

         //ENCODE THE STRING INTO BINARY
         UTF8Encoding encode = new UTF8Encoding();
         // No byte order mark is written by this encoder, so appended pieces join without stray
         // markers.
         byte [] data = encode.GetBytes ( text );
         int size = data.Length;

         // ( WRITE TO THE OUTPUT FILE ) ... NO CARRIAGE RETURN AT END OF LINE !!!
         f_out.Write(data, 0, size);
      }
   }
}
