/*
LIBRARY:   Debug
VERSION:   1.0.0

FUNCTIONS:

-> NEW ( name )
   Creates the tracker functions.
   NOTE:  This text file is very useful as a permanent record when testing an application!

-> ~DESTRUCTOR ( )
   Destroys the trackor.

-> Milestone ( text )
   Records a TRACK GROUP milestone in the system!
   NOTE:  The text line supplies the milestone message to report.  The milestone message is
   appended to a file on disk in one pass!

NOTES:

This class includes tools that may be used by programmers to resolve diagnostic issues in
an application.  In particular these track variables will record milestone progress reports
which allow programmers to find areas in the code that need improvement (depending on the
task the application is doing at the time).
*/

using System ;
using System.Text;
using System.IO ;


namespace Library
{
	/// <summary>
	/// This library document describes the debugging tools in detail!
	/// </summary>
	public class Track
	{   
      // OUR DATA SET ...

      string name = "";  // REPORTING FILE NAME ...


      //* MILESTONE REPORTING CLASSES ... *//

		//
		//CLASS CONSTRUCTOR:
		//
      //This function will creates a new milestone tracking class.  A name is supplied
      //that identifies the output file name!
      public Track(string name)
      {
         // A null name throws here; the trimmed name is used as given by every later Milestone
         // call.
         this.name = name.Trim ( );
      }

      //
		//MILESTONE TRACKING CODE:
		//
      //The following code provides a writing class for this object.  The class appends the
      //supplied text to the reports file!  This is used to create project milestone reports
      //that can be shared
      public void Milestone ( String text )
      {
         // ( ENCODE THE TEXT IN UTF8 )

         UTF8Encoding encoder = new UTF8Encoding();

         // No line break is added; callers must include their own to separate milestones.
         Byte [] data = encoder.GetBytes(text);

         // Byte count, not character count, since UTF-8 characters may take several bytes.
         int size = data.Length;

         // ( OPEN, APPEND, CLOSE IN ONE PASS ... NOT RECOMMENDED FOR HIGH SPEED "TRACING" )

         FileStream output = new FileStream(name,FileMode.Append,System.IO.FileAccess.Write);

         //SEEK TO THE END OF THE FILE STREAM TO APPEND THE DATA REQUESTED BY THIS FUNCTION
         output.Seek(0, SeekOrigin.End);

         //WRITE THE CHARACTERS TO THE FILE STREAM
         output.Write(data, 0, size);

         // Closing after each message releases the file between calls, so other readers see every
         // milestone at once and nothing is left unflushed.
         output.Close();
      }
	}
}
