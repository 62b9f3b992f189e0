// Stands in for the maker's product programs (the illustration systems of annuity products), which
// are not in the tree: a plain LibProdForm product, "Product.DLL" with class "Product.Product"
// derived directly from Library.ProdForm. Its Info (read by ProdFormLoad.GetInfo) names its
// profiles (ProductProfile.XML beside it) and its classes, which the launcher writes into the
// registry Install key. DoForm shows the packets it was given; on OK it hands back, as a form
// does, the output packets and a page of its own on the canvas. It computes nothing. Not part of
// the product.

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace Product
{
	public class Product : ProdForm
	{
		private TextBox TextGiven;
		private Button PushOK;
		private Button PushCancel;

		public Product() : base()
		{
			VNum = "1.0";
			Comment = "Stand-in product";

			// What the launcher's RegistryUpdate writes (Install key of ServiceGate\UpdateBuild)
			// and what Integrate, SysItem.Profiles and the callers filter on.
			Info["NameCompany"] = "Example Life (stand-in)";
			Info["NameProduct"] = "Stand-in Annuity System";
			Info["ServiceGate"] = "SSL";
			Info["UpdateBuild"] = "SSL_Product";
			Info["Profiles"] = "ProductProfile";
			Info["ProductClass"] = "Annuity";
			Info["ProductType"] = "SPDA,FPDA";

			TextGiven = new TextBox();
			TextGiven.Multiline = true;
			TextGiven.ReadOnly = true;
			TextGiven.ScrollBars = ScrollBars.Both;
			TextGiven.WordWrap = false;
			TextGiven.Font = new Font(FontFamily.GenericMonospace, 9);
			TextGiven.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			TextGiven.Location = new Point(8, 8);
			TextGiven.Size = new Size(544, 392);

			PushOK = new Button();
			PushOK.Text = "OK";
			PushOK.DialogResult = DialogResult.OK;
			PushOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			PushOK.Location = new Point(408, 408);
			PushOK.Size = new Size(68, 24);

			PushCancel = new Button();
			PushCancel.Text = "Cancel";
			PushCancel.DialogResult = DialogResult.Cancel;
			PushCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			PushCancel.Location = new Point(484, 408);
			PushCancel.Size = new Size(68, 24);

			ClientSize = new Size(560, 440);
			Controls.Add(TextGiven);
			Controls.Add(PushOK);
			Controls.Add(PushCancel);
			AcceptButton = PushOK;
			CancelButton = PushCancel;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Stand-in product";
		}

		public override DialogResult DoForm(
			Form the_parent,
			ProdFormMode the_mode,
			Packet data_product,
			Packet data_describe,
			Packet data_person,
			Packet data_in,
			Packet data_out,
			Packet data_optprint,
			Canvas my_canvas,
			ArrayList my_graphs,
			InitFile init_parent,
			ProxySetup proxy_setup,
			StateList the_states)
		{
			// the product the caller picked, from this product's own profiles
			string the_index = data_product.GetString("ProductIndex");
			string the_name = String.Empty;
			ProdProfile the_profile = new ProdProfile();
			try
			{
				the_profile.LoadMarkup(RPath + Info.GetString("Profiles") + ".XML", "Profile");
				foreach (string the_key in the_profile.ListRecord(String.Empty))
				{
					if (String.Compare(the_profile.GetString(the_key + ".Index"), the_index, true) == 0)
						the_name = the_profile.GetString(the_key + ".Name");
				}
			}
			catch
			{
			}

			Text = "Stand-in product - " + (the_name.Length > 0 ? the_name : "no product chosen");

			string the_text = "Mode: " + the_mode.ToString() + " (" + ((int)the_mode).ToString() + ")\r\n";
			the_text += "Folder (RPath): \"" + RPath + "\"\r\n";
			the_text += "Product: " + (the_name.Length > 0 ? the_name : "-") + "\r\n";
			the_text += "States: " + (the_states == null ? "none given" : "default " + the_states.Default) + "\r\n";
			the_text += "Settings of the caller: " + (init_parent == null ? "none" : "given") + "; proxy: " + (proxy_setup == null ? "none" : "given") + "\r\n";
			the_text += "Canvas: " + my_canvas.PageTotal.ToString() + " page(s); graphs: " + my_graphs.Count.ToString() + "\r\n";
			the_text += Given("Product", data_product);
			the_text += Given("Describe", data_describe);
			the_text += Given("Person", data_person);
			the_text += Given("In", data_in);
			the_text += Given("Out", data_out);
			the_text += Given("Print options", data_optprint);
			TextGiven.Text = the_text;
			TextGiven.Select(0, 0);

			DialogResult the_result = ShowDialog(the_parent);

			// handed back only on OK, as a form does
			if (the_result == DialogResult.OK)
			{
				data_out.Reset();
				data_out["ProductIndex"] = the_index;
				data_out["ProductName"] = the_name;
				data_out["Premium"] = data_in.GetDecimal("Premium");
				data_out["WithType"] = data_in.GetString("WithType");

				data_optprint.Reset();
				data_optprint["Page1"] = 1;

				// one page of its own, after the pages the caller's canvas already holds
				Canvas the_page = new Canvas();
				the_page.FontSize = 16;
				the_page.FontBold = true;
				the_page.PutText("Product illustration (stand-in)");
				the_page.NewParagraph();
				the_page.FontSize = 11;
				the_page.FontBold = false;
				the_page.PutText("Product: " + (the_name.Length > 0 ? the_name : "-") + " (" + the_index + ")");
				the_page.NewParagraph();
				the_page.PutText("Company: " + Info.GetString("NameCompany"));
				the_page.NewParagraph();
				the_page.PutText("Client: " + data_person.GetString("ClientName"));
				the_page.NewParagraph();
				the_page.PutText("Premium: " + data_in.GetDecimal("Premium").ToString("$#,##0.00"));
				the_page.NewParagraph();
				the_page.PutText("Withdrawals: " + data_in.GetString("WithType"));
				the_page.NewParagraph();
				the_page.NewParagraph();
				the_page.PutText("This page stands in for the maker's product illustration; no values are computed.");
				the_page.NewParagraph();
				my_canvas.Import(the_page, true);
			}

			return the_result;
		}

		// A packet as text: each value on a line, each array on one line, bytes by their count.
		private string Given(string the_name, Packet the_packet)
		{
			string the_text = "\r\n[" + the_name + "]\r\n";
			foreach (string the_value in the_packet.ListValue())
				the_text += the_value + " = " + Shown(the_packet[the_value]) + "\r\n";
			foreach (string the_array in the_packet.ListArray())
			{
				the_text += the_array + "() =";
				int the_base = the_packet.BaseArray(the_array);
				for (int i = 0, iEnd = the_packet.SizeArray(the_array); i < iEnd; i++)
					the_text += " " + Shown(the_packet[the_array, the_base + i]);
				the_text += "\r\n";
			}
			return the_text;
		}

		private string Shown(object the_data)
		{
			if (the_data == null)
				return "(none)";
			if (the_data is byte[])
				return "(" + ((byte[])the_data).Length.ToString() + " bytes)";
			if (the_data is string)
				return "\"" + (string)the_data + "\"";
			return the_data.ToString();
		}
	}
}
