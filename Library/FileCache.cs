using System;
using System.IO;

//---------------------------------------------------------
namespace Library {
	
public class FileCache
{
	public string path;
	public int wait;

	//Constructor
	public FileCache(string p)
	{
		path=p;
		wait=1;
	}
	public FileCache(string p,int w)
	{
		path=p;
		wait=w;
	}

	//----------------------------------------
	//Clear off old cache files
	public void FileClear()
	{FileClear(0);}
	public void FileClear(int keep)
	{
		Directory.CreateDirectory(path);
		// Either separator counts, so a Linux path such as "/var/App/Cache/" cuts as well.
		char[] sep =new char[] { '\\', '/' };
		int pos1   =path.LastIndexOfAny(sep);
		int pos2   =pos1>0 ? path.LastIndexOfAny(sep,pos1-1) : -1;
		// The settings file name is the last folder name in path plus ".Init", placed inside the
		// folder; e.g. "C:\App\Cache\" gives "C:\App\Cache\Cache.Init". Needs path to end with a
		// separator.
		string sini=Path.GetFullPath(path + path.Substring(pos2+1,pos1-pos2-1) + ".Init");
		InitFile ini=new InitFile();
		ini.FileLoad(sini);

		//Check if it's time to clear off old cache
		bool clear=true;
		if(ini.Exists("FileClear")){
			//Check last clear date
			DateTime datemax=ini.GetDateTime("FileClear");
			datemax=datemax.Date;
			// Only whole days count; with wait=1, a cleanup dated yesterday allows another today.
			if(datemax.AddDays(wait) > DateTime.Today){
				//already cleared recently
				clear=false;
			}
		}
		if(clear){
			//clear any old files out of cache folder
			//cache folder, so no subdirs
			string[] files=Directory.GetFiles(path, "*.*");
			for(int i=0; i<files.Length; i++){
				// Case-insensitive match so the settings file is never deleted.
				if(string.Compare(files[i],sini,true)!=0){
					DateTime date=File.GetCreationTime(files[i]);
					date=date.Date;
					// With keep=0, every file created today or earlier is deleted.
					if(date.AddDays(keep) <= DateTime.Today)
						File.Delete(files[i]);
				}
			}

			//record clear date in ini file
			ini.TokenSet("FileClear",DateTime.Today);
			ini.FileSave(sini);
		}
	}

}//-------------------------------------------------------
}//End of namespace
//-------------------------------------------------------
