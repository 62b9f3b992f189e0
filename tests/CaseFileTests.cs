using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Case files as StretchForm keeps them: MyStore in the per-user work folder, the Open list's
	/// columns, and backup and restore of the store through ArchivePack and FileStore.Restore.
	/// Each test uses a build folder of its own and removes it.
	/// </summary>
	[Collection("Dialogs")]
	public class CaseFileTests : IDisposable
	{
		readonly MyStore store;

		public CaseFileTests()
		{
			Bin.Enter();
			// As StretchForm.DoForm sets its store up, under a build name of this test's own.
			store = new MyStore();
			store.TheGate = "SSL";
			store.TheBuild = "Tests_" + Guid.NewGuid().ToString("N");
			store.FileDir = "Storage";
			store.Columns.Add("Name,Person/ClientNameReverse");
			store.Columns.Add("Current Value,In/AccountValue,$0");
			store.Columns.Add("Total Years,Out/TotalYrs,I");
			store.Make();
		}

		public void Dispose()
		{
			if (Directory.Exists(store.PathToBuild)) Directory.Delete(store.PathToBuild, true);
		}

		static ArrayList Case(string first, string last, decimal value)
		{
			var person = new Packet(); person.Tag = "Person";
			person["ClientNameFirst"] = first; person["ClientNameLast"] = last;
			person["ClientNameReverse"] = last + ", " + first;
			var data_in = new Packet(); data_in.Tag = "In";
			data_in["AccountValue"] = value;
			var u = new Packet(); u["Name"] = "Ann " + last; u["Disburse"] = 100m;
			data_in["UltimateIn", 0] = u;
			var data_out = new Packet(); data_out.Tag = "Out";
			data_out["TotalYrs"] = 40;
			var opt = new Packet(); opt.Tag = "OptPrint";
			opt["PageReport"] = 1;
			return new ArrayList { person, data_in, data_out, opt };
		}

		static Packet Tagged(ArrayList list, string tag)
		{
			foreach (Packet p in list) if (string.Equals((string)p.Tag, tag, StringComparison.OrdinalIgnoreCase)) return p;
			return null;
		}

		[Fact]
		public void CaseIsSavedListedAndLoaded()
		{
			store.Save(Case("John", "Smith", 250000m), "Smith, John");

			// The store is a real folder under the build folder: the "\" joints became folders.
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelnoVio", "SSL", store.TheBuild, "Storage");
			string file = Path.Combine(folder, "Smith,_John.XML");
			Assert.True(File.Exists(file));

			// The Open list reads its columns from the stored file.
			var item = new FileItem(file, "Smith, John", store.Columns);
			Assert.Equal(new[] { "Smith, John", "$250,000", "40" }, item.ColData);

			ArrayList back = store.Load("Smith, John");
			Assert.Equal(4, back.Count);
			Assert.Equal("Smith, John", Tagged(back, "Person").GetString("ClientNameReverse"));
			Assert.Equal(250000m, Tagged(back, "In").GetDecimal("AccountValue"));
			Assert.Equal("Ann Smith", Tagged(back, "In").GetPacket("UltimateIn", 0).GetString("Name"));
			Assert.Equal(1, Tagged(back, "OptPrint").GetInt32("PageReport"));
		}

		[Fact]
		public void DefaultCaseIsKeptApartFromTheStore()
		{
			Assert.Empty(store.LoadDef());
			store.SaveDef(Case("", "", 100000m));
			Assert.Equal(100000m, Tagged(store.LoadDef(), "In").GetDecimal("AccountValue"));
			// The default is no stored case: the Open list does not show it.
			Assert.Empty(Directory.GetFiles(store.PathToStore, "*.XML"));
		}

		/// <summary>
		/// Restores the backup in `folder` with the write-over choice given, answering the
		/// dialogs of FileStore.Restore as a user does: the folder, the (only) backup, the choice.
		/// </summary>
		void Restore(string folder, StoreWriteOver choice)
		{
			using (var driver = new DialogDriver())
			using (var owner = new Form())
			{
				driver.On("FormFolder", f => f.DialogResult = DialogResult.OK)
					.On("FormBackupList", f => f.DialogResult = DialogResult.OK)
					.On("FormWriteOver", f => { ((FormWriteOver)f).Mode = choice; f.DialogResult = DialogResult.OK; });
				FileStore.Restore(owner, new InitFile(), 1f, store.TheBuild, store.PathToStore, string.Empty, folder);
				Assert.Empty(driver.Messages);
			}
		}

		[Fact]
		public void BackupIsRestoredNeverOrUpdate()
		{
			store.Save(Case("John", "Smith", 250000m), "Smith, John");
			store.Save(Case("Jane", "Doe", 80000m), "Doe, Jane");
			string smith = store.PathToStore + "Smith,_John.XML";
			string doe = store.PathToStore + "Doe,_Jane.XML";
			File.SetLastWriteTime(smith, DateTime.Now.AddDays(-2));

			// The backup, as FileStore.Backup makes it: every stored case, by file name.
			string folder = Path.Combine(Path.GetTempPath(), store.TheBuild) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(folder);
			try
			{
				var pack = new ArchivePack();
				pack.Make(folder + "Backup_" + store.TheBuild + "_1.NETRes", store.TheBuild, "Before changes");
				pack.DoBackup(new[] { "Doe,_Jane.XML", "Smith,_John.XML" }, store.PathToStore);

				var again = new ArchivePack();
				again.Load(pack.Name);
				Assert.Equal("Before changes", again.List.Description);
				Assert.Equal(2, again.List.Items.Count);

				// Smith's case changes, Doe's is deleted.
				store.Save(Case("John", "Smith", 1m), "Smith, John");
				File.Delete(doe);

				// Never: a stored case stays as it is; a missing one comes back.
				Restore(folder, StoreWriteOver.Never);
				Assert.Equal(1m, Tagged(store.Load("Smith, John"), "In").GetDecimal("AccountValue"));
				Assert.Equal(80000m, Tagged(store.Load("Doe, Jane"), "In").GetDecimal("AccountValue"));

				// Update: a stored case older than its backup is written over.
				File.SetLastWriteTime(smith, DateTime.Now.AddDays(-3));
				Restore(folder, StoreWriteOver.Update);
				Assert.Equal(250000m, Tagged(store.Load("Smith, John"), "In").GetDecimal("AccountValue"));
				// and takes back the date it had when backed up.
				ArchiveItem item = (ArchiveItem)again.List.Items[again.List.Find("Smith,_John.XML")];
				Assert.Equal(item.DateWrite, Convert.ToDateTime(File.GetLastWriteTime(smith).ToString("G")));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
