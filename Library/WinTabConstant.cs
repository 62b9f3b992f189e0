/*
 * Holds the WinTab integer codes used by the capture control and device list: info categories and
 * indexes, a context option, packet field flags, button event codes and the packet message number.
 */
namespace Library {
public class WinTabConstant {
   public static int WTI_INTERFACE   = 1;
   public static int IFC_NDEVICES    = 4;
   public static int WTI_DEVICES     = 100;
   public static int DVC_NAME        = 1;
   public static int DVC_X           = 12;
   public static int DVC_Y           = 13;
   public static int DVC_NPRESSURE   = 15;
   public static int WTI_DEFCONTEXT  = 3;
   public static int CXO_MESSAGES    = 0x0004;
   public static int PK_BUTTONS      = 0x0040;
   public static int PK_X            = 0x0080;
   public static int PK_Y            = 0x0100;
   public static int PK_NORMAL_PRESSURE = 0x0400; 
   public static int TBN_UP          = 1;
   public static int TBN_DOWN        = 2;
   public static int WT_PACKET       = 0x7ff0;

   }

} //namespace
