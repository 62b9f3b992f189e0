using System;
using System.IO;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Serial activation: a password that was not issued for the name and product is refused,
	/// and an activation record whose last access lies ahead of the clock (the clock set back) is
	/// refused on loading.
	/// </summary>
	public class ActivateTests
	{
		[Fact]
		public void WrongPasswordIsRefused()
		{
			string name = Activate.NameResolve("Ann", "", "Baker");
			Exception e = Assert.Throws<Exception>(() => Activate.PasswordIn("0123ABCD", name, "Stretch_1"));
			Assert.Contains("invalid password", e.Message);
		}

		[Fact]
		public void ClockSetBackIsRefused()
		{
			string file = Path.Combine(Path.GetTempPath(), "ActivateTests_" + Guid.NewGuid().ToString("N") + ".NETActivate");
			try
			{
				ActFile a = new ActFile();
				a.NameFirst = "Ann";
				a.NameLast = "Baker";
				a.Save(file);
				a.Load(file);

				// the record as the program writes it, last used a day after today's clock
				long later = DateTime.Now.ToUniversalTime().AddDays(1).Ticks;
				using (FileStream f = new FileStream(file, FileMode.Open, FileAccess.Write))
				{
					f.Seek(-12, SeekOrigin.End);
					ByteStream.PutInt64(f, later);
					ByteStream.PutInt32(f, a.GetCRC("Ann", "", "Baker", 0, later));
				}
				Exception e = Assert.Throws<Exception>(() => new ActFile().Load(file));
				Assert.Contains("Access date conflict", e.Message);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
