using System;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

namespace Library
{
  /// <summary>
  /// A container for Tokens (instance of InitToken).
  /// </summary>
  /// <remarks>
  /// <p>A Token is an association between a key and a string value like in the following table:</p>
  /// <table>
  /// <tr><td><b>Key</b></td><td><b>Value</b></td></tr>
  /// <tr><td>Datasource</td><td>TestDB</td></tr>
  /// <tr><td>HeadquartersID</td><td>3</td></tr>
  /// <tr><td>PacketDimension</td><td>512000.7</td></tr>
  /// <tr><td>IsEnabled</td><td>True</td></tr>
  /// </table>
  /// </remarks>
  public class InitFile
  {
    /// <summary>
    /// A pointer for parent object.
    /// </summary>
    /// <remarks>
    /// <para>Set this field to <c>null</c> to cancel the reference to last   
    /// parent object.</para>
    /// </remarks>
    public InitFile Parent;

    /// <summary>
    /// Keys are kept sorted by ordinal comparison, so enumeration and ToString output are in key
    /// order.
    /// </summary>
    private SortedList Token; 

    /// <summary>
    /// Initialize object with no parent and empty list of tokens.
    /// </summary>
    public InitFile()
    {
      // With no parent, FileLoad and FileSave use the disk directly.
      Parent = null;
      Token = new SortedList();
    }

    /// <summary>
    /// Reads and return a string value from an association. If key no exists return an empty string.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return string format of the data.</para>
    /// <para>Return empty string if no reference found in Init object.</para>
    /// </returns>
    public string GetString(string tkey) 
    {
      return TokenGet(tkey);
    }
    /// <summary>
    /// Reads and return a int16 value from an association. If key no exists return zero value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return int16 format of the data.</para>
    /// <para>Return 0 (zero) if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned zero value.
    /// </remarks>
    public short GetInt16(string tkey) 
    {
      string wValue = TokenGet(tkey);
      short iValue = 0;
      // Invalid or out-of-range text is swallowed and yields 0. A missing key gives an empty
      // string, which also fails to convert.
      try { iValue = Convert.ToInt16(wValue); } catch {}
      return iValue;
    }
    /// <summary>
    /// Reads and return a int32 value from an association. If key no exists return zero value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return int32 format of the data.</para>
    /// <para>Return 0 (zero) if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned zero value.
    /// </remarks>
    public int GetInt32(string tkey) 
    {
      string wValue = TokenGet(tkey);
      int iValue = 0;
      try { iValue = Convert.ToInt32(wValue); } catch {}
      return iValue;
    }
    /// <summary>
    /// Reads and return a int64 value from an association. If key no exists return zero value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return int64 format of the data.</para>
    /// <para>Return 0 (zero) if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned zero value.
    /// </remarks>
    public long GetInt64(string tkey) 
    {
      string wValue = TokenGet(tkey);
      long iValue = 0;
      try { iValue = Convert.ToInt64(wValue); } catch {}
      return iValue;
    }
    /// <summary>
    /// Reads and return a float value from an association. If key no exists return zero value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return float format of the data.</para>
    /// <para>Return 0 (zero) if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned zero value.
    /// </remarks>
    public float GetSingle(string tkey) 
    {
      String wValue = TokenGet(tkey);
      float dValue = 0.0f;
      // Convert uses the current culture, so text written under a culture with a different decimal
      // separator may parse wrongly or come back as 0.
      try { dValue = Convert.ToSingle(wValue); } catch {}
      return dValue;
    }
    /// <summary>
    /// Reads and return a double value from an association. If key no exists return zero value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return double format of the data.</para>
    /// <para>Return 0 (zero) if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned zero value.
    /// </remarks>
    public double GetDouble(string tkey) 
    {
      String wValue = TokenGet(tkey);
      double dValue = 0.0;
      try { dValue = Convert.ToDouble(wValue); } catch {}
      return dValue;
    }
    /// <summary>
    /// Reads and return a decimal value from an association. If key no exists return zero value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return decimal format of the data.</para>
    /// <para>Return 0 (zero) if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned zero value.
    /// </remarks>
    public decimal GetDecimal(string tkey) 
    {
      String wValue = TokenGet(tkey);
      Decimal dValue = 0;
      try { dValue = Convert.ToDecimal(wValue); } catch {}
      return dValue;
    }
    /// <summary>
    /// Reads and return a boolean value from an association. If key no exists return false value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return boolean format of the data.</para>
    /// <para>Return <c>False</c> if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned false value.
    /// </remarks>
    public bool GetBoolean(string tkey) 
    {
      String wValue = TokenGet(tkey);
      Boolean bValue = false;
      // Only "True" or "False", in any letter case, convert; "1" and "yes" give false.
      try { bValue = Convert.ToBoolean(wValue); } catch {}
      return bValue;
    }
    /// <summary>
    /// Reads and return a DateTime value from an association. If key no exists return a special value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return DateTime format of the data.</para>
    /// <para>Return the special value if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// <para>Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned the special value.</para>
    /// <para>Special value is DateTimeMinValue.</para>
    /// </remarks>
    public DateTime GetDateTime(string tkey) 
    {
      String wValue = TokenGet(tkey);
      DateTime dValue = DateTime.MinValue;
      // Parsed with the current culture, matching the culture-dependent "d"/"G" formats written by
      // TokenSet.
      try { dValue = Convert.ToDateTime(wValue); } catch {}
      return dValue;
    }
    /// <summary>
    /// Reads and return a Color value from an association. If key no exists return a special value.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return Color format of the data.</para>
    /// <para>Return the special value if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// <para>Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned the special value.</para>
    /// <para>Special value is Color.Black.</para>
    /// </remarks>
    public Color GetColor(string tkey) 
    {
      String wValue = TokenGet(tkey);
      Color clrValue = Color.Black;
      try
      {
        // Expects "R,G,B" with three integers. Alpha is never stored, so colours always load
        // opaque. Values outside 0..255 make FromArgb throw, and the result stays Black.
        string[] wRGB = wValue.Split(new char[] {','});
        if (wRGB.Length == 3)
        {
          int iR = Convert.ToInt32(wRGB[0]);
          int iG = Convert.ToInt32(wRGB[1]);
          int iB = Convert.ToInt32(wRGB[2]);
          clrValue = Color.FromArgb(iR, iG, iB);
        }
      } 
      catch {}
      return clrValue;
    }
    /// <summary>
    /// Reads and return a Point value from an association. If key not exist return empty point.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return Point format of the data.</para>
    /// <para>Return empty point if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned empty point.
    /// </remarks>
    public Point GetPoint(string tkey) 
    {
      String wValue = TokenGet(tkey);
      Point pValue = Point.Empty;
      try
      {
        string[] wPoint = wValue.Split(new char[] {','});
        // Any count other than two parts leaves the value empty without an exception.
        if (wPoint.Length == 2)
        {
          pValue.X = Convert.ToInt32(wPoint[0]);
          pValue.Y = Convert.ToInt32(wPoint[1]);
        }
      } 
      catch {}
      return pValue;
    }
    /// <summary>
    /// Reads and return a PointF value from an association. If key not exist return empty point.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return PointF format of the data.</para>
    /// <para>Return empty point if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned empty point.
    /// </remarks>
    public PointF GetPointF(string tkey) 
    {
      String wValue = TokenGet(tkey);
      PointF pValue = Point.Empty;
      try
      {
        string[] wPoint = wValue.Split(new char[] {','});
        // Coordinates are written and read with the invariant culture, so the comma only
        // separates the two parts.
        if (wPoint.Length == 2)
        {
          pValue.X = Convert.ToSingle(wPoint[0], CultureInfo.InvariantCulture);
          pValue.Y = Convert.ToSingle(wPoint[1], CultureInfo.InvariantCulture);
        }
      } 
      catch {}
      return pValue;
    }
    /// <summary>
    /// Reads and return a Size value from an association. If key not exist return empty size.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return Size format of the data.</para>
    /// <para>Return empty size if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned empty size.
    /// </remarks>
    public Size GetSize(string tkey) 
    {
      String wValue = TokenGet(tkey);
      Size sValue = Size.Empty;
      try
      {
        string[] wSize = wValue.Split(new char[] {','});
        if (wSize.Length == 2)
        {
          sValue.Width = Convert.ToInt32(wSize[0]);
          sValue.Height = Convert.ToInt32(wSize[1]);
        }
      } 
      catch {}
      return sValue;
    }
    /// <summary>
    /// Reads and return a SizeF value from an association. If key not exist return empty size.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <returns>
    /// <para>Return SizeF format of the data.</para>
    /// <para>Return empty size if no reference found in Init object.</para>
    /// </returns>
    /// <remarks>
    /// Conversion is peformed if possible otherwise the value is ignored  
    /// and then returned empty size.
    /// </remarks>
    public SizeF GetSizeF(string tkey) 
    {
      String wValue = TokenGet(tkey);
      SizeF sValue = SizeF.Empty;
      try
      {
        string[] wSize = wValue.Split(new char[] {','});
        if (wSize.Length == 2)
        {
          sValue.Width = Convert.ToSingle(wSize[0], CultureInfo.InvariantCulture);
          sValue.Height = Convert.ToSingle(wSize[1], CultureInfo.InvariantCulture);
        }
      } 
      catch {}
      return sValue;
    }

    /// <summary>
    /// Export list of all key in the object.
    /// </summary>
    /// <returns>All key in array in no specific order.</returns>
    public string[] List() 
    {
      // Keys are joined with tabs and split again. Keys pass ValidateKey and so never contain
      // tabs, which keeps the split exact.
      String Buffer = String.Empty;
      int C = Token.Count;
      for (int i=0; i<C; i++)
      {
  		  if (i>0) 
          Buffer += '\t';
		    Buffer += (String)Token.GetKey(i);
      }

      string[] ret = new string[0];
      // Without this guard, splitting an empty buffer would give one empty key instead of an empty
      // array.
      if (Buffer.Length>0)
       ret = Buffer.Split(new char[] {'\t'});
       
      return ret;
    }
    /// <summary>
    /// Checks if a key already exists in the list. 
    /// </summary>
    /// <param name="tkey">Key reference</param>
	  public bool Exists(string tkey)
	  {
      // Keys are trimmed everywhere, so " a " and "a" address the same token. Lookup is
      // case-sensitive.
      string cKey = tkey.Trim();
    	if (Token.IndexOfKey(cKey)==-1) 
        return false; 
      else 
        return true;
	  }
    /// <summary>
    /// Checks if a key exist, otherwise launch an exception.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public string TokenAssert(string tkey) 
    {
      // Returns the key unchanged, so the call can wrap a key inline.
      if (!Exists(tkey))
        throw new Exception("Library.InitFile - Key \"" + tkey + "\" not found");
      return tkey;
    }
    /// <summary>
    /// Clear the list of element in the object.
    /// </summary>
    public void TokenClear() 
    {
      Token.Clear();
    }
    /// <summary>
    /// Clear and item elements in the object.
    /// </summary>
    public void TokenClear(string tkey) 
    {
    	string cKey = tkey.Trim();
      int i = Token.IndexOfKey(cKey);
      if (i!=-1)
	      Token.RemoveAt(i);
    }
    /// <summary>
    /// Retrieves the value associated with specified key. 
    /// </summary>
    /// <param name="tkey">Key reference </param>
    public string TokenGet(string tkey) 
    {
    	string cKey = tkey.Trim();
      string Buffer = String.Empty;

      int i = Token.IndexOfKey(cKey);
      if (i!=-1) 
        Buffer = (String)Token.GetByIndex(i);

      return Buffer;
    }
    /// <summary>
    /// Set the value associated with specified key. 
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, string tdata) 
    {
      string cKey = tkey.Trim();
    	// Leading and trailing spaces in values are lost on every set.
    	string cData = tdata.Trim();

      int i = Token.IndexOfKey(cKey);
      if (i!=-1) 
      {
        // Existing keys are overwritten without validation; only new keys are checked.
        Token.SetByIndex(i, cData);
      }
      else 
      {
        ValidateKey(cKey);
        Token.Add(cKey, cData);
      }
    }
    /// <summary>
    /// Set the value associated with specified key from an int16 variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Int16 tdata) 
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from an int32 variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Int32 tdata) 
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from an int64 variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Int64 tdata) 
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a float variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, float tdata) 
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a double variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, double tdata) 
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a decimal variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, decimal tdata) 
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a boolean variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Boolean tdata)
    {
      TokenSet(tkey, tdata.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a date variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    /// <remarks>
    /// <para>Default format for Initfile::TokenSet(string, DateTime).</para>
    /// <para>The "d" format is used when the value has no time of day, otherwise the "G" format is used.</para>
    /// </remarks>
    public void TokenSet(string tkey, DateTime tdata)
    {
      String wFormat;
      // Date-only values are written as "d", so they round-trip without a midnight time.
      if (tdata.TimeOfDay == TimeSpan.Zero)
        wFormat = "d";
      else
        wFormat = "G";

      TokenSet(tkey, tdata.ToString(wFormat));
    }
    /// <summary>
    /// Set the value associated with specified key from a color variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Color tdata)
    {
      TokenSet(tkey, tdata.R.ToString() + "," + tdata.G.ToString() + "," + tdata.B.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a point variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Point tdata)
    {
      TokenSet(tkey, tdata.X.ToString() + "," + tdata.Y.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a point variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, PointF tdata)
    {
      TokenSet(tkey, tdata.X.ToString(CultureInfo.InvariantCulture) + "," + tdata.Y.ToString(CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Set the value associated with specified key from a size variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, Size tdata)
    {
      TokenSet(tkey, tdata.Width.ToString() + "," + tdata.Height.ToString());
    }
    /// <summary>
    /// Set the value associated with specified key from a size variable.
    /// </summary>
    /// <param name="tkey">Key reference</param>
    public void TokenSet(string tkey, SizeF tdata)
    {
      TokenSet(tkey, tdata.Width.ToString(CultureInfo.InvariantCulture) + "," + tdata.Height.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Adjust the position and dimension of a window form rule based on some default values.
    /// </summary>
    /// <param name="f">A instance of Window.Form</param>
    /// <remarks>
    /// <p>Dimensione della finestra viene calcolata secondo la regola:</p>
    /// <ul>
    /// <li>Dimensione minima uguale alla dimensione minima inizializzata con il costruttore.</li>
    /// <li>Dimensione massima uguale ad una percentuale dell'area di destinazione. ( 80% )</li>
    /// </ul>
    /// </remarks>
    public void FormLoad(Form f)
    {
      // The width follows the form's MinimumSize, and the height is 80% of the target area (screen
      // work area or owner client area).
      FormSize fs = new FormSize(FormSizeMode.Min, 1.0f,
                                 FormSizeMode.Max, 0.80f);
      FormLoad(f, fs);
    }
    /// <summary>
    /// Adjust the position and dimension of a window form rule based on custom rules.
    /// </summary>
    /// <param name="f">A instance of Window.Form</param>
    /// <param name="s">A instance of FormSize</param>
    public void FormLoad(Form f, FormSize s)
    {
      // Geometry of target area inside window
      Rectangle targetWA = Screen.GetWorkingArea(f.Bounds);
      Rectangle targetArea = Rectangle.Empty;

      bool wMDI = false;
      if (f.Owner == null)
      {
        wMDI = true;
      }
      else
      {
        // Ingores custom owner with tag "Splash"
        if (f.Owner.Tag is String &&
            String.Compare( (String)f.Owner.Tag, "Splash", true) == 0 )
        {
          wMDI = true;
        }
      }


      if (wMDI) // not exists parent dimension
      {
        targetArea = targetWA;
      }
      else // exists parent dimesion
      {
        // The owner's client area in screen coordinates, so CenterParent excludes the owner's
        // caption and borders.
        targetArea.Location = f.Owner.PointToScreen(Point.Empty);
        targetArea.Size = f.Owner.ClientSize;
      }
      
      // Finestra di destinazione
      Size wSize = new Size(f.Width, f.Height);
      Point wPoint;
      
      switch (f.FormBorderStyle)
      {
        // Only sizable forms take a stored or computed size; other styles keep their designed
        // size.
        case FormBorderStyle.Sizable:

          if (Exists("WinSize")) 
            wSize = GetSize("WinSize");
          else
            wSize = s.GetSize(f.MinimumSize, targetArea.Size);
          
          break;
      }

      // check the dimension settings
      if (wSize.Width > targetWA.Width)
        wSize.Width = targetWA.Width;
      if (wSize.Height > targetWA.Height)
        wSize.Height = targetWA.Height;
      if (wSize.Width < f.MinimumSize.Width)
        wSize.Width = f.MinimumSize.Width;
      if (wSize.Height < f.MinimumSize.Height)
        wSize.Height = f.MinimumSize.Height;
      
      // position of the window
      wPoint = Point.Empty;
      // Centred start positions ignore a stored WinPos, matching FormSave, which never writes one
      // for them.
      switch (f.StartPosition)
      {
        case FormStartPosition.CenterScreen:
          wPoint.X = targetWA.X + (targetWA.Width - wSize.Width) / 2;
          wPoint.Y = targetWA.Y + (targetWA.Height - wSize.Height) / 2;
          break;
        case FormStartPosition.CenterParent:
          wPoint.X = targetArea.X + (targetArea.Width - wSize.Width) / 2;
          wPoint.Y = targetArea.Y + (targetArea.Height - wSize.Height) / 2;
          break;
        default:
          // get last values
          if (Exists("WinPos")) 
            wPoint = GetPoint("WinPos");
          else
          {
            wPoint.X = targetArea.X + (targetArea.Width - wSize.Width) / 2;
            wPoint.Y = targetArea.Y + (targetArea.Height - wSize.Height) / 2;
          }
          break;
      }
      
      // check boundary issue
      if (wPoint.X + wSize.Width > targetWA.Right)
        wPoint.X = targetWA.Right - wSize.Width;
      if (wPoint.Y + wSize.Height > targetWA.Bottom)
        wPoint.Y = targetWA.Bottom - wSize.Height;
      if (wPoint.X < targetWA.Left)
        wPoint.X = targetWA.Left;
      if (wPoint.Y < targetWA.Top)
        wPoint.Y = targetWA.Top;
        
      f.SetBounds(wPoint.X, wPoint.Y, wSize.Width, wSize.Height);
      
      // restore session
      if (f.MinimizeBox || f.MaximizeBox)
      {
        if (Exists("WinState"))
        {
          int wStatus = GetInt32("WinState");
          // Every non-normal value, including the -1 written for a minimized window, restores as
          // Maximized, so a window never reopens minimized.
          if (wStatus != (int)FormWindowState.Normal)
            f.WindowState = FormWindowState.Maximized;
        }
      }
    }
    /// <summary>
    /// Save the changes to the initfile form a form window.
    /// </summary>
    /// <param name="f">A Window.Form</param>
    /// <remarks>
    /// <p>The tokens WinPos save current window position.</p>
    /// </remarks>
    public void FormSave(Form f)
    {
      // Get the geometry with a API call
      WinWINDOWPLACEMENT wp = new WinWINDOWPLACEMENT();
      // The normal-position rectangle is the restore bounds, so a maximized or minimized form
      // still saves its normal size and position.
      WinAPI.GetWindowPlacement(f.Handle, wp);

      Size wSize = new Size(wp.rcNormalPosition.right - wp.rcNormalPosition.left,
                            wp.rcNormalPosition.bottom - wp.rcNormalPosition.top);
      Point wPoint = new Point(wp.rcNormalPosition.left,
                               wp.rcNormalPosition.top);

      switch (f.FormBorderStyle)
      {
        case FormBorderStyle.Sizable:
          TokenSet("WinSize", wSize);
          break;
        default:
          break;
      }
      
      switch (f.StartPosition)
      {
        case FormStartPosition.CenterScreen:
          break;
        case FormStartPosition.CenterParent:
          break;
        default:
          TokenSet("WinPos", wPoint);
          break;
      }
      if (f.MinimizeBox || f.MaximizeBox)
      {
        switch (f.WindowState)
        {
          case FormWindowState.Maximized:
            // WinState codes: 1 maximized, -1 minimized, 0 normal. FormLoad treats any non-zero
            // code as maximized.
            TokenSet("WinState", 1);
            break;
          case FormWindowState.Minimized:
            TokenSet("WinState", -1);
            break;
          default:
            TokenSet("WinState", 0);
            break;
        }
      }
    }
    /// <summary>
    /// Load data from a permanent file system file.
    /// </summary>
    /// <param name="fname">The absolute path for the file.</param>
    /// <remarks>
    /// <p>If Parent is not null the content is read from the parent token named as the file.</p>
    /// </remarks>
    public void FileLoad(string fname)
    {
      // Cheching source for call text base function
      String Content = String.Empty;
      // With a parent, the file is never touched; the text comes from the parent token named after
      // the file.
      if (Parent == null)
      {
        // Check exists a file (Do not throw any exception)
        if (File.Exists(fname))
        {
          // Open a file with read access
          FileStream sInput = new FileStream(fname, 
                                             FileMode.Open, 
                                             FileAccess.Read);
          
          // Redim a vector dinamically to length of file
          int  sSize = (int)sInput.Length;
          byte[] iBuffer = new byte[sSize];
          
          // read bytes to memory buffer
          sInput.Read(iBuffer, 0, sSize);
          sInput.Close();
          
          // Decode UTF8 to string
          UTF8Encoding cUTF8 = new UTF8Encoding();
          // A byte order mark at the start of the file is decoded as part of the text.
          Content = cUTF8.GetString(iBuffer, 0, sSize); 
        }
      }
      else 
      {
        // Get the single file name for a possbile abolsute path
        int wIndex1 = fname.LastIndexOfAny(new char[] { '\\', '/' });
        int wIndex2 = fname.LastIndexOf('.');
        if (wIndex2<=wIndex1) // check '.' after '\\' but not exist an extension
          wIndex2 = fname.Length;
        string wORF = fname.Substring(wIndex1+1, wIndex2 - wIndex1-1);
        
        // get a content from parent
        Content = Parent.TokenGet(wORF);
      }
      
      // A missing file or parent token gives empty text and so clears all tokens.
      FileText(Content);
    }
    /// <summary>
    /// Load data from a text format version of Init file.
    /// </summary>
    /// <remarks>
    /// <p>Init file has following form:</p>
    /// <code>
    /// vTokenKey = vTokenData
    /// </code>
    /// <p>Where vTokenKey and vTokenData follow the rules from DSFile</p>
    /// <ul>
    /// <li>vTokenKey : {A..Z} {a..z} { 0..9 } _</li>
    /// <li>vTokenData : Literal { \" }</li>
    /// </ul>
    /// <p>If destination object has already tokesn, these ones will be destroyed.</p>
    /// </remarks>
    public void FileText(string text)
    {
      // The existing tokens are cleared before parsing, so a format error leaves the object only
      // partly loaded.
      TokenClear();

      // Process Inituialization File
      String cToken = String.Empty;
      String cData = String.Empty;
      
      int iState = 0;
      TextParse pInput = new TextParse();
      
      pInput.FileText(text);
      int wLine;
      while (!pInput.EndOfFile)
      {
        wLine = pInput.LineNumber; // For errors and debug information
        TextParseWord pw = pInput.NextWord();
        // State 0 expects a key, state 1 expects "=", and state 2 expects a value at the end of
        // the line. A key followed only by "=" stores an empty value.
        switch (iState)
        {
          case 0:
            // A key alone on a line is an error.
            if (pInput.EndOfLine)
              throw new Exception("Library.InitFile - Invalid format in line " + wLine.ToString());
            cToken = pw.text;
            iState = 1;
            break;

          case 1:
            if (String.Compare(pw.text,"=",true) == 0)
            {
              if (pInput.EndOfLine)
              {
                try
                {
                  TokenSet(cToken, cData);
                }
                catch (Exception e) 
                {
                  throw new Exception( e.Message + " in line " + wLine.ToString() );
                }

                cToken = String.Empty;
                cData = String.Empty;
                iState = 0;
              }
              else
                iState =2;
            }
            else
              throw new Exception("Library.InitFile - Invalid format in line " + wLine.ToString());

            break;
  
          case 2:
            if (pInput.EndOfLine)
            {
              cData = pw.text;

              try
              {
                TokenSet(cToken, cData);
              }
              catch (Exception e) 
              {
                throw new Exception( e.Message + " in line " + wLine.ToString() );
              }
              
              cToken = String.Empty;
              cData = String.Empty;
              iState = 0;
            }
            else
              throw new Exception("Library.InitFile - Invalid format in line " + wLine.ToString());
            break;
        }
      }
    }
    /// <summary>
    /// Save data in a text format to a permanent file system file.
    /// </summary>
    /// <param name="fname">The absolute path for the file.</param>
    /// <remarks>
    /// <p>FileSave writes the text version produced by ToString.</p>
    /// <p>If Parent is not null the content is stored in the parent token named as the file.</p>
    /// <p>Exceptions:</p>
    /// <ul>
    /// <li>Attempted to write a readonly file.</li>
    /// </ul>
    /// </remarks>
    public void FileSave(string fname)
    {
      String Content = ToString();

      if (Parent == null)
      {
        // FileMode.Create truncates an existing file, and a read-only file throws. The text is
        // written without a byte order mark.
        FileStream sOutput = new FileStream(fname, 
                                            FileMode.Create, 
                                            FileAccess.Write);

        UTF8Encoding cUTF8 = new UTF8Encoding();
        byte[] iBuffer = cUTF8.GetBytes(Content);
        int nSize = iBuffer.Length;
        sOutput.Write(iBuffer, 0, nSize);
        sOutput.Close();
      }
      else 
      {
        // Get the single file name for a possbile abolsute path
        int wIndex1 = fname.LastIndexOfAny(new char[] { '\\', '/' });
        int wIndex2 = fname.LastIndexOf('.');
        if (wIndex2<=wIndex1) // check '.' after '\\' but not exist an extension
          wIndex2 = fname.Length;
        string wORF = fname.Substring(wIndex1+1, wIndex2 - wIndex1-1);
        
        // get a content from parent
        Parent.TokenSet(wORF, Content);
      }
    }

    /// <summary>
    /// Indexed accessort use an association key.
    /// </summary>
    public string this[string tkey]
    {
      get { return TokenGet(tkey); }
      set { TokenSet(tkey, value); }
    }
    
    /// <summary>
    /// Convert the object in a initialization file.
    /// </summary>
    /// <returns>
    /// <p>Return a string format for all association in the instance</p>
    /// </returns>
    /// <remarks>
    /// This Token collection has following pattern.
    /// </remarks>
    /// <code>
    /// vTokenKey = vTokenData
    /// </code>
    /// <p>Where vTokenKey and vTokenData follow the rules from DSFile</p>
    /// <ul>
    /// <li>vTokenKey : {A..Z} {a..z} { 0..9 } _</li>
    /// <li>vTokenData : Literal { \" }</li>
    /// </ul>
    public override string ToString()
    {
      String Content = String.Empty;

      for (int i=0, C = Token.Count; i<C; i++)
      {
        Content += (String)Token.GetKey(i);
        Content += "=";
        // Values are escaped with quotes so that FileText reads them back as a single literal.
        Content += TextParse.Escape((string)Token.GetByIndex(i), '\"');
        Content += "\r\n";
      }
      
      return Content;
    }
    /// <summary>
    /// Rinomina o sposta dei file si disco.
    /// </summary>
    /// <param name="f_from">Nome attuale del flie da rinominare.</param>
    /// <param name="f_to">Nuovo nome del file.</param>
    /// <remarks>
    ///Copia un file solo se la destinazione non esiste, in caso contrario il file sorgente viene cancellato.
    ///<ol>
    ///<li>Se la destinazione non esiste viene creata prima di procedere con la cancellazione della sorgente.</li>
    ///<li>Se la destinazione esiste esegue la cancellazione della sorgente.</li>
    /// </ol>
    ///Entrambi I parametri devono essere percorsi completi absoluti.
    ///</remarks>
    public void FileMove(string f_from, string f_to)
    {
      if (File.Exists(f_from))
      {
        // If the destination exists, the source is deleted and the destination is kept unchanged.
        if (!File.Exists(f_to))
          File.Move(f_from, f_to);
        else
          File.Delete(f_from);
      }
    }
    /// <summary>
    /// Verify if match an identifier conforming the DSFile Token rules.
    /// </summary>
    /// <param name="qkey">The key to evaluate.</param>
    private void ValidateKey(string qkey)
    {
      bool wError = false;

      // empty string is not allowed
      int nLen = qkey.Length;
      if (nLen == 0)
        wError = true;
      
      for (int i=0; i<nLen; i++)
      {
        char wChar = qkey[i];

        // The nested ifs mean a character fails only when it is not a letter, not an underscore,
        // and not a digit past the first position. Non-ASCII letters are rejected.
        if (!('A' <= wChar && wChar <= 'Z'))
        if (!('a' <= wChar && wChar <= 'z'))
        if (!('_' == wChar))
        {
          if (!(i > 0 && '0' <= wChar && wChar <= '9'))
          {
            wError = true;
            break;
          }
        }
      }
     
      if (wError)
        throw new Exception("Library.InitFile - Key \"" + qkey + "\" invalid");
    }
  }
  /// <summary>
  /// File system cache for nested InitFile objects.
  /// </summary>
  /// <remarks>
  /// <para>This class implements a file system cache managment for nested InitFile using a
  /// parent/children scheme. Parent attribute in the child with not blank</para>
  /// <para>Parent is a global varaible.</para>
  /// </remarks>
  public class InitCache  
  { 
    /// <summary>
    /// Keyed by the exact name string passed to Load, so different spellings of the same path
    /// become separate entries.
    /// </summary>
    private Hashtable Cache;
    private InitFile Parent;

    public InitCache(InitFile parent)
    {
      Parent = parent;
      Cache = new Hashtable();
    }
    /// <summary>
    /// Return a loaded file from file name. If the file is already in cache reuse it instead load it again.
    /// </summary>
    public InitFile Load(string name)
    {
      InitFile ifo = (InitFile)Cache[name];
      // A cache miss for a name with no parent token still caches an empty InitFile.
      if (ifo == null)
      {
        ifo = new InitFile();
        // The parent is attached only while loading and saving, so cached objects keep no
        // reference to it between calls.
        ifo.Parent = Parent;
        ifo.FileLoad(name);
        ifo.Parent = null;
         
        Cache[name] = ifo;
      }

      return ifo;
    }
    /// <summary>
    /// Send to storage all file in the cache.
    /// </summary>
    public void Flush()
    {
      IDictionaryEnumerator Entry = Cache.GetEnumerator();
      while (Entry.MoveNext())
      {
        InitFile ifo = (InitFile)Entry.Value;
        ifo.Parent = Parent;
        // Entries are saved in hashtable order. An exception stops the loop and leaves that
        // entry's Parent set.
        ifo.FileSave((String)Entry.Key);
        ifo.Parent = null;
      }
    }
    /// <summary>
    /// Release loaded file from cache.
    /// </summary>
    public void Clear()
    {
      Cache.Clear();
    }
  }
}
