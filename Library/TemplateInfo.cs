/*
 * Holds a template's metadata and page size; the constructor sets empty text, a new comment
 * Packet, current timestamps, zero counts and letter-size page defaults.
 */
using System;

namespace Library {
  public class TemplateInfo {

    public string   Title;
    public string   Author;
    public string   Company;
    public Packet   Comments;
    public DateTime DateCreated;
    public DateTime DateRevised;
    public int      Revision;
    public int      NumPages;
    public int      NumWords;
    public int      NumChars;
    public int      PageXSize;
    public int      PageYSize;

    public TemplateInfo() {
      Title       = string.Empty;
      Author      = string.Empty;
      Company     = string.Empty;
      Comments    = new Packet();
      DateCreated = DateTime.Now;
      DateRevised = DateTime.Now;
      Revision    = 0;
      NumPages    = 0;
      NumWords    = 0;
      NumChars    = 0;
      // The page size uses 1440 units per inch: 12240 / 1440 = 8.5.
      PageXSize   = 12240; // 8.5in
      PageYSize   = 15840; // 11in
    }

  }

}
