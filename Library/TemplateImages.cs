/*
 * Fills image placeholders in a template from its comment packet: for each comment key starting
 * with "Image" whose "$"-prefixed token HasToken does not report, it turns the key's value into a
 * path, extracted to a temp file or joined to a directory, then substitutes it escaped.
 */
using System;
using System.IO;
using System.Collections;

namespace Library {
  public class TemplateImages {

    public static void Load(Template      my_data, 
                            TemplateInfo  my_info, 
                            ArrayList     temp_list, 
                            string        rpath) {
      // An empty resource name selects the plain-file branch below.
      Load(my_data, my_info, temp_list, rpath, string.Empty);
    }

    public static void Load(Template      my_data, 
                            TemplateInfo  my_info, 
                            ArrayList     temp_list, 
                            string        rpath,
                            string        rname) {
      string[] tl = my_info.Comments.ListValue();
      foreach (string s in tl) {
        if (s.StartsWith("Image")) {
          string token  = "$"+s;
          if (!my_data.HasToken(token)) {
            string value   = my_info.Comments.GetString(s);
            string val     = string.Empty;
            try {
              if (rname.Length > 0) {
                val         = Path.GetTempFileName();
                ResLoad my_res = new ResLoad();
                // The resource path, resource name and the key's value form one "|"-separated
                // argument; the result goes into a fresh temp file.
                my_res.Extract(rpath+rname+"|"+value, val);

                // add to temp_list list
                temp_list.Add(val);
              }
              else {
                val      = rpath+value;
                if (!File.Exists(val)) {
                  throw new Exception("File \""+val+"\" not found.");
                }
              }
            }
            catch (Exception e) {
              // Any failure, the missing-file case included, is rewrapped with the key name, such
              // as "Image1".
              throw new Exception("TemplateImages.Load - Cannot load \""+s+"\" {"+e.Message+"}");
            }
            // Backslashes are doubled after escaping, so C:\a becomes C:\\a.
            my_data.SubToken(token, CanvasEscape.Out(val).Replace("\\","\\\\"));
          }
        }
      }
    }

  }

}
