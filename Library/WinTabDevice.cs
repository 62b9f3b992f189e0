/*
 * Enumerates WinTab devices once, in the WinTabDeviceList constructor, and keeps each one as a
 * WinTabDevice with its name, surface size and pressure span. The index into List is the device
 * number that WinTabCapture.Open takes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Library {

public class WinTabDevice {
 public String Name;
 public Size Surface;
 public int  Pressure;

 public WinTabDevice() {
   Name  = String.Empty;
   Surface = Size.Empty;
   Pressure = 0;
   }
 /// <summary>
 /// Returning Name lets list controls show the device name.
 /// </summary>
 public override String ToString() { return Name; }
 }

public class WinTabDeviceList {
 public ArrayList List;

 [DllImport("WinTab32.dll")]
   static extern int WTInfo(int wCategory,	int nIndex,	byte[] lpOutput); 

 public WinTabDeviceList() {
   List = new ArrayList();
   // Construct a list of available digitizing devices.

   int i,j,k,l,m;
   byte[] ar= new byte[4];

   k= WTInfo(WinTabConstant.WTI_INTERFACE, WinTabConstant.IFC_NDEVICES, ar);

   j = BitConverter.ToInt32(ar,0);

   // If the interface reports zero devices, the list stays empty.
   for (i=0; i<j; i++) {

       byte[] ary = new byte[256];
       k = WTInfo(WinTabConstant.WTI_DEVICES+i, WinTabConstant.DVC_NAME, ary);

       // The name ends at the first zero byte; if none is found in 256 bytes, all 256 are decoded.
       for (l = 0; l < 256; l++) 
         if (ary[l] == 0) break;

       UTF8Encoding enc = new UTF8Encoding(false);

       String n = enc.GetString(ary,0,l);

       byte[] ax = new byte[16];
       // Each axis query yields two 32-bit values read at offsets 0 and 4; the size is the second
       // minus the first, so 0 and 15200 give 15200.
       k = WTInfo(WinTabConstant.WTI_DEVICES+i, WinTabConstant.DVC_X, ax);
       m = BitConverter.ToInt32(ax,0);
       l = BitConverter.ToInt32(ax,4);
       int dx = l - m;

       k = WTInfo(WinTabConstant.WTI_DEVICES+i, WinTabConstant.DVC_Y, ax);
       m = BitConverter.ToInt32(ax,0);
       l = BitConverter.ToInt32(ax,4);
       int dy = l - m;

       k = WTInfo(WinTabConstant.WTI_DEVICES+i, WinTabConstant.DVC_NPRESSURE, ax);
       m = BitConverter.ToInt32(ax,0);
       l = BitConverter.ToInt32(ax,4);
       int p = l-m;

       List.Add(new WinTabDevice { Name = n, Surface = new Size(dx, dy), Pressure = p });
       }
     }
   }

} //namespace
