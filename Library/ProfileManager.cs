using System;
using System.Windows.Forms;

using Library;

namespace Library
{
	//---Global placeholder for Event delegates

	//---post load index changing, so later that source data can be figured out
	public delegate bool EventProfileLoadProdIndex( string Index );

}
