/*
 * Writes a Bitmap to a GIF file. It reduces the image to at most 256 colors, most frequent first,
 * and LZW-compresses the palette indices. Bytes pass through a chain of objects: GIF_OutImage
 * feeds codes to GIF_OutBit, which packs them into bytes for GIF_OutBlock, which groups them into
 * length-prefixed sub-blocks for GIF_OutFile. The file must be opened, given its screen header and
 * flags, then one image, and only then closed, because each step appends to the same stream in GIF
 * order.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using Pointer=Library.Pointer;
using System.Collections;

namespace Library
{
	// GIF画像をエクスポートする
	public class MyGIF
	{
		/// <summary>
		/// Calls run in GIF order: signature, logical screen size, screen flags, one image at the
		/// origin, and finally the trailer.
		/// </summary>
		public static void Export(Bitmap BSave,string FName)
		{
			int sx=BSave.Size.Width;
			int sy=BSave.Size.Height;
			GIF_OutImage outimg=new GIF_OutImage();
			outimg.m_bit.m_block.m_file.Open(FName);
			outimg.m_bit.m_block.m_file.Head((short)sx,(short)sy);
			outimg.m_bit.m_block.m_file.Map();
			outimg.Image(BSave,Point.Empty);
			outimg.m_bit.m_block.m_file.Close();
		}
		// GIF出力ファイル
		protected class GIF_OutFile
		{
			string s;
			string t;
			FileStream f;
			public GIF_OutFile()
			{
				s="GIF87a";
				t=";";
				f=null;
			}
			public void Open(string name)
			{
				f=new FileStream(name,FileMode.Create,FileAccess.Write);
				Data(new UTF8Encoding().GetBytes(s));
			}
			public void Close()
			{
				Data(new UTF8Encoding().GetBytes(t));
				f.Close();
			}
			public void Data(byte[] data)
			{
				Data(data,data.Length);
			}
			public void Data(byte[] data,int dlen)
			{
				f.Write(data,0,dlen);
			}
			/// <summary>
			/// Logical screen width and height, two bytes each from BitConverter.
			/// </summary>
			public void Head(short sx,short sy)
			{
				Data(BitConverter.GetBytes(sx));
				Data(BitConverter.GetBytes(sy));
			}
			/// <summary>
			/// Three zero bytes: screen flags with no global color table, background index 0 and
			/// aspect ratio 0. This leaves the palette to the local table that Image writes.
			/// </summary>
			public void Map()
			{
				byte[] data=new byte[1];
				data[0]=0;
				Data(data);
				data[0]=0;
				Data(data);
				data[0]=0;
				Data(data);
			}
		}

		// GIF出力ブロック
		protected class GIF_OutBlock
		{
			public GIF_OutFile m_file;
			/// <summary>
			/// Count of pending bytes in data. It never exceeds 255, the largest GIF sub-block.
			/// </summary>
			int dlen;
			byte[] data;
			public GIF_OutBlock()
			{
				m_file=new GIF_OutFile();
				dlen=0;
				data=new byte[255];
			}
			/// <summary>
			/// Writes a length byte, then the payload. With nothing pending it writes a single zero
			/// byte, which is the block terminator that E_O_D relies on.
			/// </summary>
			public void Dump()
			{
				byte[] buf=new byte[1];
				buf[0]=(byte)dlen;
				m_file.Data(buf);
				if(dlen>0)
				{
					m_file.Data(data,dlen);
					dlen=0;
				}
			}
			public void Data(byte d)
			{
				// Flushing before storing keeps every sub-block at 255 bytes or fewer.
				if(dlen==255)Dump();
				data[dlen++]=d;
			}
			public bool Dirty
			{
				get
				{
					bool ret=false;
					if(dlen>0)ret=true;
					return ret;
				}
			}
		}
		// GIF出力ビット列
		protected class GIF_OutBit
		{
			public GIF_OutBlock m_block;
			int b_size;
			/// <summary>
			/// Pending bits, least significant first. b_size says how many of them are valid.
			/// </summary>
			int b_data;
			public GIF_OutBit()
			{
				m_block=new GIF_OutBlock();
				b_size=0;
				b_data=0;
			}
			public void Dump()
			{
				m_block.Data((byte)(b_data&0xff));
				int size=Math.Min(8,b_size);
				if(size>0)
				{
					b_size-=size;
					b_data>>=size;
				}
			}
			public void Data(int q_size,int q_data)
			{
				// Example: with 3 bits pending, a 9-bit code is shifted left 3 and b_size becomes
				// 12. One byte is emitted and 4 bits stay pending.
				b_data|=q_data << b_size;
				b_size+=q_size;
				while(b_size>=8)
				{
					Dump();
				}
			}
			/// <summary>
			/// Pushes out the partial last byte, flushes any pending sub-block, then writes the
			/// zero-length terminator block.
			/// </summary>
			public void E_O_D()
			{
				while(b_size>0)Dump();
				if(m_block.Dirty)m_block.Dump();
				m_block.Dump();
			}
		}
		// GIF出力イメージ
		protected class GIF_OutImage
		{
			public GIF_OutBit m_bit;
			string s;
			public GIF_OutImage()
			{
				m_bit=new GIF_OutBit();
				s=",";
			}
			public void Image(Bitmap bmap,Point bpos)
			{
				int ii,jj,mm;
				int sx=bmap.Size.Width;
				int sy=bmap.Size.Height;
				Head((short)sx,(short)sy,(short)bpos.X,(short)bpos.Y);
				#region ヒストグラム
				BitmapData data=bmap.LockBits(new Rectangle(Point.Empty,bmap.Size),ImageLockMode.ReadOnly,PixelFormat.Format32bppRgb);
				int count=sx*sy;
				int[] color=(int[])Pointer.GetInt32(data.Scan0,count);
				bmap.UnlockBits(data);
				Hashtable table=new Hashtable();
				// Counts how many pixels share each 32-bit color value.
				for(ii=0;ii<count;ii++)
				{
					int hcol=color[ii];
					Histogram hist=(Histogram)table[hcol];
					if(hist==null)
					{
						hist=new Histogram();
						hist.the_color=hcol;
						table[hcol]=hist;
					}
					hist.the_count++;
				}
				ArrayList hlist=new ArrayList();
				// Insertion sort by descending count. Equal counts go after the ones already
				// placed.
				foreach(Histogram hist in table.Values)
				{
					mm=hlist.Count;
					for(ii=0;ii<mm;ii++)
					{
						if(((Histogram)hlist[ii]).the_count<hist.the_count)break;
					}
					hlist.Insert(ii,hist);
				}
				#endregion

				#region 量子化テーブル
				int numcol=Math.Min(256,hlist.Count);
				int map_size;
				// Smallest table size 2^map_size that holds numcol colors. For example, 5 colors
				// give 3 (8 entries), and 256 colors run the loop out to 8.
				for(map_size=1;map_size<8;map_size++)
				{
					if(numcol<=1<<map_size)break;
				}
				int[] colmap=new int[256];
				table.Clear();
				mm=hlist.Count;
				for(ii=0;ii<mm;ii++)
				{
					Histogram hist=(Histogram)hlist[ii];
					int test=hist.the_color;
					if(ii<numcol)
					{
						table[test]=ii;
						colmap[ii]=test;
					}
					else
					{
						// Colors beyond the palette map to the palette entry with the smallest
						// squared RGB distance. On ties, the first such entry wins.
						int min=0;
						int dst=0;
						for(jj=0;jj<numcol;jj++)
						{
							int n=((Histogram)hlist[jj]).Error(test);
							if(jj==0)
							{
								min=n;
								dst=jj;
							}
							else if(min>n)
							{
								min=n;
								dst=jj;
							}
						}
						table[test]=dst;
					}
				}
				Map(map_size,colmap);
				Code(map_size);
				#endregion

				#region LZW_パック
				byte[] spix=new byte[count];
				mm=0;
				for(ii=0;ii<count;ii++,mm++)
				{
					spix[ii]=(byte)(int)table[color[mm]];
				}
				#endregion

				#region LZW_圧縮
				GIF_Table gtable=new GIF_Table();
				// Example for map_size 3: codes 0–7 are pixels, 8 is clear and 9 is end, the next
				// free code is 10, and the returned width is 4 bits.
				int bit_size=gtable.Init(map_size);
				int out_cc=gtable.c_cc;
				m_bit.Data(bit_size,out_cc);
				string tok0=String.Empty;
				string tok1=String.Empty;
				mm=0;
				int num=0;
				for(ii=0;ii<count;ii++)
				{
					// tok0 is the longest prefix found in the table and num is its code. Each
					// pixel is one char, so a token's chars are palette indices.
					string tok=new string((char)spix[ii],1);
					tok1=tok0+tok;
					mm=gtable.Find(tok1);
					// On a miss, the extended string is added and the prefix code is written.
					// Matching then restarts from this pixel, whose code equals its index.
					if(mm==-1)
					{
						gtable.Add(tok1);
						out_cc=num;
						m_bit.Data(bit_size,out_cc);
						tok0=tok;
						mm=spix[ii];
						// Codes widen once the next free code passes the current width.
						if(gtable.snum>1<<bit_size)
						{
							bit_size++;
							if(bit_size>12)
							{
								// Past 12 bits the table is reset. The clear code is written at 12
								// bits, and later codes use the reset width.
								bit_size=gtable.Init(map_size);
								out_cc=gtable.c_cc;
								m_bit.Data(12,out_cc);
							}
						}
					}
					else
					{
						tok0=tok1;
					}
					num=mm;
				}
				// Emits the final pending prefix, then the end code at the current width.
				out_cc=num;
				m_bit.Data(bit_size,out_cc);
				out_cc=gtable.c_eoi;
				m_bit.Data(bit_size,out_cc);
				m_bit.E_O_D();
				#endregion
			}
			/// <summary>
			/// Image descriptor: separator ',' followed by left, top, width and height.
			/// </summary>
			public void Head(short sx,short sy,short px,short py)
			{
				m_bit.m_block.m_file.Data(new UTF8Encoding().GetBytes(s));
				m_bit.m_block.m_file.Data(BitConverter.GetBytes(px));
				m_bit.m_block.m_file.Data(BitConverter.GetBytes(py));
				m_bit.m_block.m_file.Data(BitConverter.GetBytes(sx));
				m_bit.m_block.m_file.Data(BitConverter.GetBytes(sy));
			}
			public void Map(int p,int[] color)
			{
				{
					byte[] sub;
					byte[] data=new byte[1];
					data[0]=0;
					// 0x80 marks a local color table. 0x20 marks it sorted, which fits the palette
					// being ordered by frequency. p-1 encodes 2^p entries.
					data[0]|=0x80;
					data[0]|=0x20;
					data[0]|=(byte)(p-1);
					m_bit.m_block.m_file.Data(data);
					// Slots past the used colors come from colmap's zeros.
					int max=1<<p;
					for(int ii=0;ii<max;ii++)
					{
						sub=new byte[3];
						sub[0]=(byte)((color[ii]>>16)&0xff);
						sub[1]=(byte)((color[ii]>>8)&0xff);
						sub[2]=(byte)(color[ii]&0xff);
						m_bit.m_block.m_file.Data(sub);
					}
				}
			}
			public void Code(int p)
			{
				byte[] data=new byte[1];
				// Minimum LZW code size. A 1-bit palette is written as 2, matching Init's handling
				// of p 1.
				if(p==1)p=p+1;
				data[0]=(byte)p;
				m_bit.m_block.m_file.Data(data);
			}
			protected class Histogram
			{
				public int the_color;
				public int the_count;
				public Histogram()
				{
					the_color=0;
					the_count=0;
				}
				public int Error(int test)
				{
					// Squared distance between the red, green and blue bytes of two colors.
					int d1=((test>>16)&0xff)-((the_color>>16)&0xff);
					int d2=((test>>8)&0xff)-((the_color>>8)&0xff);
					int d3=(test&0xff)-(the_color&0xff);
					return d1*d1+d2*d2+d3*d3;
				}
			}
		}
		// GIFテーブル
		protected class GIF_Table
		{
			private Hashtable hash;
			public int snum;
			public int c_cc;
			public int c_eoi;
			public GIF_Table()
			{
				hash=new Hashtable();
				snum=0;
				c_cc=0;
				c_eoi=0;
			}
			public int Init(int p)
			{
				hash.Clear();
				int max=1<<p;
				string tok;
				int ii;
				for(ii=0;ii<max;ii++)
				{
					tok=new string((char)ii,1);
					hash[tok]=ii;
				}
				snum=max;
				// For p 1, two extra codes are skipped so that clear and end fall at 4 and 5, as
				// for a 2-bit table.
				if(p==1)
				{
					snum++;
					snum++;
					p++;
				}
				c_cc=snum++;
				c_eoi=snum++;
				p++;
				return p;
			}
			public void Add(string s)
			{
				hash[s]=snum;
				snum++;
			}
			public int Find(string s)
			{
				// Returns -1 for a string not yet in the table.
				object idx=hash[s];
				if(idx==null)idx=-1;
				return (int)idx;
			}
		}
	}
}
