// STAND-IN ENGINE. The real typesetting engine of the library can't be had; this class takes its
// place so that EQServer and winFormsEQServer run. It does no typesetting: TeX and MathML are
// converted for the few elements below, and a formula is drawn as the text of its token elements
// on one line. It checks no licence. The library's build encrypts this assembly and embeds it as
// the resource that Singleton loads.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Garlanix.EquationServer_CORE
{
	public class CEquationServer_CORE
	{
		static readonly XNamespace MathNS = "http://www.w3.org/1998/Math/MathML";
		private string m_LicenseString;

		public CEquationServer_CORE(string LicenseString, LicenseUsageMode UsageMode, Assembly Server, Assembly Caller)
		{
			m_LicenseString = LicenseString;
		}

		public string Distribution_LicenseString
		{
			get { return m_LicenseString; }
		}

		#region "   TeX <-> MathML   "
		public string TeX2MathML(string TeX)
		{
			int pos = 0;
			return new XElement(MathNS + "math", ParseRow(TeX ?? "", ref pos, false)).ToString(SaveOptions.DisableFormatting);
		}

		private object[] ParseRow(string tex, ref int pos, bool inGroup)
		{
			var items = new System.Collections.Generic.List<object>();
			XElement atom;
			while ((atom = ParseScripted(tex, ref pos, inGroup)) != null) items.Add(atom);
			return items.ToArray();
		}

		// An atom followed by any number of ^ and _ scripts.
		private XElement ParseScripted(string tex, ref int pos, bool inGroup)
		{
			XElement atom = ParseAtom(tex, ref pos, inGroup);
			while (atom != null && SkipSpace(tex, ref pos) && (tex[pos] == '^' || tex[pos] == '_'))
			{
				string name = tex[pos++] == '^' ? "msup" : "msub";
				atom = new XElement(MathNS + name, atom, Argument(tex, ref pos));
			}
			return atom;
		}

		// Null at the end of the text, or at the '}' that closes a group.
		private XElement ParseAtom(string tex, ref int pos, bool inGroup)
		{
			if (!SkipSpace(tex, ref pos) || (inGroup && tex[pos] == '}')) return null;
			char c = tex[pos];
			if (c == '{')
			{
				pos++;
				var row = new XElement(MathNS + "mrow", ParseRow(tex, ref pos, true));
				if (pos < tex.Length) pos++;
				return row;
			}
			if (char.IsLetter(c)) { pos++; return Token("mi", c.ToString()); }
			if (char.IsDigit(c))
			{
				int start = pos;
				while (pos < tex.Length && (char.IsDigit(tex[pos]) || tex[pos] == '.')) pos++;
				return Token("mn", tex.Substring(start, pos - start));
			}
			if (c == '\\' && pos + 1 < tex.Length)
			{
				int start = pos++;
				if (char.IsLetter(tex[pos])) { while (pos < tex.Length && char.IsLetter(tex[pos])) pos++; }
				else pos++;
				string name = tex.Substring(start, pos - start);
				if (name == "\\frac") return new XElement(MathNS + "mfrac", Argument(tex, ref pos), Argument(tex, ref pos));
				if (name == "\\sqrt") return new XElement(MathNS + "msqrt", Argument(tex, ref pos));
				return Token("mi", name);
			}
			pos++;
			return Token("mo", c.ToString());
		}

		private XElement Argument(string tex, ref int pos)
		{
			return ParseAtom(tex, ref pos, true) ?? new XElement(MathNS + "mrow");
		}

		private static XElement Token(string name, string text)
		{
			return new XElement(MathNS + name, text);
		}

		private static bool SkipSpace(string tex, ref int pos)
		{
			while (pos < tex.Length && char.IsWhiteSpace(tex[pos])) pos++;
			return pos < tex.Length;
		}

		public string MathML2TeX(string MathML)
		{
			return ToTeX(XElement.Parse(MathML));
		}

		private string ToTeX(XElement e)
		{
			var kids = e.Elements().Select(ToTeX).ToArray();
			switch (e.Name.LocalName)
			{
				case "mi": case "mn": case "mo": case "mtext": return e.Value;
				case "mrow": return "{" + Join(kids) + "}";
				case "msup": return Join(kids[0], "^", kids[1]);
				case "msub": return Join(kids[0], "_", kids[1]);
				case "mfrac": return Join("\\frac", kids[0], kids[1]);
				case "msqrt": return Join("\\sqrt", kids.Length == 1 ? kids[0] : "{" + Join(kids) + "}");
				default: return Join(kids);
			}
		}

		// Puts a space where two parts would otherwise read as one: a control word before a letter,
		// or a number before a digit.
		private static string Join(params string[] parts)
		{
			var sb = new StringBuilder();
			string last = "";
			foreach (string part in parts)
			{
				if (part.Length == 0) continue;
				if (last.Length > 0)
				{
					bool word = System.Text.RegularExpressions.Regex.IsMatch(last, @"\\[A-Za-z]+$") && char.IsLetter(part[0]);
					bool number = (char.IsDigit(last[last.Length - 1]) || last[last.Length - 1] == '.') && char.IsDigit(part[0]);
					if (word || number) sb.Append(' ');
				}
				sb.Append(part);
				last = part;
			}
			return sb.ToString();
		}
		#endregion

		#region "   Layout and drawing   "
		// The formula as one line: the text of its token elements in document order.
		private static string FormulaText(string MathML)
		{
			if (string.IsNullOrEmpty(MathML)) throw new ArgumentException("The MathML is empty.");
			string[] tokens = { "mi", "mn", "mo", "mtext" };
			return string.Concat(XElement.Parse(MathML).DescendantsAndSelf().Where(e => tokens.Contains(e.Name.LocalName)).Select(e => e.Value));
		}

		private static Font FormulaFont(float FontSize, bool Bold, bool Italic)
		{
			FontStyle style = (Bold ? FontStyle.Bold : FontStyle.Regular) | (Italic ? FontStyle.Italic : FontStyle.Regular);
			return new Font(FontFamily.GenericSerif, FontSize, style);
		}

		// The text's size, rounded up, and the font's ascent, both in g's pixels.
		private static Size Measure(Graphics g, string text, Font font, out int baseline)
		{
			SizeF size = g.MeasureString(text, font);
			baseline = (int)Math.Ceiling(font.GetHeight(g) * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetLineSpacing(font.Style));
			return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
		}

		public Size Render(string MathML, Graphics g, float FontSize, bool Bold, bool Italic, ref int ImgBaseline, ref string sError)
		{
			try
			{
				string text = FormulaText(MathML);
				using (Font font = FormulaFont(FontSize, Bold, Italic))
				{
					Size size = Measure(g, text, font, out ImgBaseline);
					g.DrawString(text, font, Brushes.Black, 0, 0);
					return size;
				}
			}
			catch (Exception Exp)
			{
				sError = Exp.Message;
				return Size.Empty;
			}
		}

		public Bitmap Bitmap(string MathML, float FontSize, bool Bold, bool Italic, Color ForeColor, Color BackColor, PixelFormat PixelFormat, int ImgResolution, ref int ImgBaseline, ref string sError)
		{
			try
			{
				string text = FormulaText(MathML);
				using (Font font = FormulaFont(FontSize, Bold, Italic))
				{
					Size size;
					using (var probe = new Bitmap(1, 1))
					{
						probe.SetResolution(ImgResolution, ImgResolution);
						using (Graphics g = Graphics.FromImage(probe)) size = Measure(g, text, font, out ImgBaseline);
					}
					var bmp = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1), PixelFormat);
					bmp.SetResolution(ImgResolution, ImgResolution);
					using (Graphics g = Graphics.FromImage(bmp))
					using (var brush = new SolidBrush(ForeColor))
					{
						g.Clear(BackColor);
						g.DrawString(text, font, brush, 0, 0);
					}
					return bmp;
				}
			}
			catch (Exception Exp)
			{
				sError = Exp.Message;
				return null;
			}
		}

		public void Draw(string MathML, Graphics g, Rectangle rect, float FontSize, bool Bold, bool Italic, Color ForeColor, Color BackColor, ref string sError)
		{
			try
			{
				string text = FormulaText(MathML);
				using (Font font = FormulaFont(FontSize, Bold, Italic))
				using (var back = new SolidBrush(BackColor))
				using (var fore = new SolidBrush(ForeColor))
				{
					g.FillRectangle(back, rect);
					g.DrawString(text, font, fore, rect);
				}
			}
			catch (Exception Exp)
			{
				sError = Exp.Message;
			}
		}
		#endregion

		#region "   JPEG files   "
		public void SaveAsJpeg(string Filename, string MathML, float FontSize, bool Bold, bool Italic, Color ForeColor, Color BackColor, PixelFormat PixelFormat, int ImgResolution, ref int ImgBaseline, ref string sError)
		{
			try
			{
				Bitmap bmp = Bitmap(MathML, FontSize, Bold, Italic, ForeColor, BackColor, PixelFormat, ImgResolution, ref ImgBaseline, ref sError);
				if (bmp == null) return;
				byte[] jpeg;
				using (bmp)
				using (var ms = new System.IO.MemoryStream())
				{
					bmp.Save(ms, ImageFormat.Jpeg);
					jpeg = ms.ToArray();
				}
				// The comment (COM) segment goes after SOI and, where there is one, the JFIF APP0 segment.
				byte[] comment = Encoding.UTF8.GetBytes(MathML);
				if (comment.Length > 65533) throw new ArgumentException("The MathML is too long for a JPEG comment block.");
				int at = 2;
				if (jpeg[2] == 0xFF && jpeg[3] == 0xE0) at += 2 + (jpeg[4] << 8 | jpeg[5]);
				using (var file = System.IO.File.Create(Filename))
				{
					file.Write(jpeg, 0, at);
					file.Write(new byte[] { 0xFF, 0xFE, (byte)((comment.Length + 2) >> 8), (byte)(comment.Length + 2) }, 0, 4);
					file.Write(comment, 0, comment.Length);
					file.Write(jpeg, at, jpeg.Length - at);
				}
			}
			catch (Exception Exp)
			{
				sError = Exp.Message;
			}
		}

		// The text of the first comment (COM) segment before the image data; empty if there is none.
		public string ReadJpegCommentBlock(string Filename)
		{
			byte[] b = System.IO.File.ReadAllBytes(Filename);
			if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) throw new ArgumentException("\"" + Filename + "\" is not a JPEG file.");
			int pos = 2;
			while (pos + 4 <= b.Length && b[pos] == 0xFF && b[pos + 1] != 0xDA && b[pos + 1] != 0xD9)
			{
				int length = b[pos + 2] << 8 | b[pos + 3];
				if (b[pos + 1] == 0xFE) return Encoding.UTF8.GetString(b, pos + 4, Math.Min(length - 2, b.Length - pos - 4));
				pos += 2 + length;
			}
			return "";
		}
		#endregion
	}
}
