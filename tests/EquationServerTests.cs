/*
 * Tests for the two server classes. Each theory body uses dynamic calls, so one body checks both
 * EQServer, built inside a fake HTTP request, and winFormsEQServer, built outside one. Two facts
 * check which licence text each class takes and where it refuses to be built. The other tests turn
 * a small TeX or MathML formula into MathML, TeX, bitmaps, drawings and JPEG files, and check the
 * colours, sizes and baselines that come back. The licence facts change process-wide state and put
 * it back in finally blocks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Garlanix.EquationServer;
using Xunit;

// HttpContext.Current, LicenseManager.CurrentContext and the current folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EquationServerTests
{
	/// <summary>
	/// MathM2LaTeX is expected to give this TeX back character for character, so the round trip
	/// compares plain strings.
	/// </summary>
	const string Formula = @"x^2+\frac{1}{2}";
	const string MathML = "<math xmlns=\"http://www.w3.org/1998/Math/MathML\"><mi>x</mi><mo>=</mo><mn>42</mn></math>";

	// An EQServer reached through its protected engine, as a subclass sees it.
	class WebServer : EQServer
	{
		public WebServer(string path) : base(path) { }
		public WebServer(System.Xml.XmlDocument licence) : base(licence) { }
		/// <summary>
		/// Reads the engine's Distribution_LicenseString by reflection on the protected ServerType
		/// and ServerInstance, so a test can see which licence text the constructor passed on.
		/// </summary>
		public object Licence { get { return ServerType.GetProperty("Distribution_LicenseString").GetValue(ServerInstance, null); } }
	}

	// A designer's licence context, keeping what is saved for the type.
	class DesignerContext : System.ComponentModel.Design.DesigntimeLicenseContext
	{
		public string Saved;
		/// <summary>
		/// Only the last key set is kept, whatever type it is set for.
		/// </summary>
		public override void SetSavedLicenseKey(Type type, string key) { Saved = key; }
	}

	static T InRequest<T>(Func<T> create)
	{
		// A request for the root of localhost, with an empty file name and query, is enough to
		// make HttpContext.Current non-null while create runs. The finally puts it back to null
		// even when create throws, so later calls start outside a request.
		HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
		try { return create(); }
		finally { HttpContext.Current = null; }
	}

	// Each job runs through both classes: EQServer made inside a request, winFormsEQServer outside.
	static dynamic Server(bool web)
	{
		// dynamic lets the theories call the same member names on two unrelated classes. The
		// members are bound at run time, so a misnamed call fails only when the test runs.
		if (web) return InRequest(() => new EQServer());
		return new winFormsEQServer();
	}

	static bool Has(Bitmap bmp, Color c, Rectangle area)
	{
		// Stops at the first pixel whose ARGB value matches exactly, alpha included, so a colour
		// blended by antialiasing does not count as a match.
		for (int x = area.Left; x < area.Right; x++)
			for (int y = area.Top; y < area.Bottom; y++)
				if (bmp.GetPixel(x, y).ToArgb() == c.ToArgb()) return true;
		return false;
	}

	static bool Has(Bitmap bmp, Color c) { return Has(bmp, c, new Rectangle(Point.Empty, bmp.Size)); }

	[Fact]
	public void WebServerTakesItsLicenceOnlyInsideARequest()
	{
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "<licence owner=\"web\" />");
		// Outside a request, all three constructors are expected to throw: one given a file, one
		// given an empty XmlDocument and one given nothing.
		foreach (Func<EQServer> create in new Func<EQServer>[] { () => new EQServer(file), () => new EQServer(new System.Xml.XmlDocument()), () => new EQServer() })
			Assert.Contains("may only be used in a .NET web application", Assert.Throws<Exception>(() => create()).Message);

		// Inside a request, the file's text is expected to come through unchanged, and an
		// XmlDocument is expected to give its OuterXml.
		Assert.Equal("<licence owner=\"web\" />", InRequest(() => new WebServer(file)).Licence);
		var doc = new System.Xml.XmlDocument();
		doc.LoadXml("<licence owner=\"doc\" />");
		Assert.Equal(doc.OuterXml, InRequest(() => new WebServer(doc)).Licence);
		Assert.StartsWith("<math", InRequest(() => new EQServer()).TeX2MathML("x"));

		// The folder in this path does not exist, so loading fails, and the message is expected to
		// start with the fixed text and to name the path.
		string missing = Path.Combine(Path.GetTempPath(), "no-such-folder", "licence.xml");
		var error = Assert.Throws<Exception>(() => InRequest(() => new EQServer(missing)));
		Assert.StartsWith("License file could not be loaded", error.Message);
		Assert.Contains(missing, error.Message);
	}

	[Fact]
	public void DesktopServerRefusesARequestAndSavesTheDeveloperLicenceAtDesignTime()
	{
		// The desktop class is expected to throw when it is built inside a request.
		Assert.Contains("may not be used in a web application", Assert.Throws<Exception>(() => InRequest(() => new winFormsEQServer())).Message);

		// A fresh folder holds the developer licence under its fixed file name. The constructor
		// runs with that folder as the current directory and with a designer licence context. Both
		// are restored before the assertion, even if the constructor throws.
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "EquationServer_DeveloperLicense.xml"), "<licence owner=\"developer\" />");
		string oldFolder = Environment.CurrentDirectory;
		LicenseContext oldContext = LicenseManager.CurrentContext;
		var context = new DesignerContext();
		try
		{
			Environment.CurrentDirectory = folder;
			LicenseManager.CurrentContext = context;
			new winFormsEQServer();
		}
		finally
		{
			LicenseManager.CurrentContext = oldContext;
			Environment.CurrentDirectory = oldFolder;
		}
		// The key saved at design time is expected to be the licence file's text.
		Assert.Equal("<licence owner=\"developer\" />", context.Saved);
	}

	[Theory, InlineData(true), InlineData(false)]
	public void TeX2MathMLBuildsTheFormulasElements(bool web)
	{
		XElement math = XElement.Parse((string)Server(web).TeX2MathML(Formula));
		XNamespace m = "http://www.w3.org/1998/Math/MathML";
		Assert.Equal(m + "math", math.Name);
		Assert.Equal(new[] { "msup", "mo", "mfrac" }, math.Elements().Select(e => e.Name.LocalName));
		Assert.Equal("x2", math.Element(m + "msup").Value);
		Assert.Equal(new[] { "1", "2" }, math.Element(m + "mfrac").Elements(m + "mrow").Select(e => e.Value));
	}

	[Theory, InlineData(true), InlineData(false)]
	public void MathM2LaTeXGivesTheTeXBack(bool web)
	{
		dynamic server = Server(web);
		Assert.Equal(Formula, (string)server.MathM2LaTeX((string)server.TeX2MathML(Formula)));

		// Like every engine call, it waits while another call holds its class's lock.
		var call = new System.Threading.Thread(() => server.MathM2LaTeX(MathML));
		lock (web ? typeof(EQServer) : typeof(winFormsEQServer))
		{
			call.Start();
			Assert.False(call.Join(200));
		}
		call.Join();
	}

	[Theory, InlineData(true), InlineData(false)]
	public void MathML2BitmapDrawsInTheColoursAndTurnsAnEngineErrorIntoAnException(bool web)
	{
		dynamic server = Server(web);
		int small = 0, large = 0;
		Bitmap given = server.MathML2Bitmap(MathML, 12f, false, false, Color.Blue, Color.Yellow, PixelFormat.Format24bppRgb, 96, ref small);
		// This overload takes no pixel format and is expected to give 32bpp ARGB, while the call
		// above keeps the 24bpp format it is given.
		Bitmap argb = server.MathML2Bitmap(MathML, 24f, true, true, Color.Blue, Color.Yellow, 96, ref large);
		Assert.Equal(PixelFormat.Format24bppRgb, given.PixelFormat);
		Assert.Equal(PixelFormat.Format32bppArgb, argb.PixelFormat);
		Assert.True(Has(given, Color.Blue) && Has(given, Color.Yellow));
		// The 24-point bold italic font must give a larger image and a larger baseline than 12
		// points, and that baseline must still lie inside the image's height.
		Assert.True(argb.Width > given.Width && argb.Height > given.Height);
		Assert.True(small > 0 && large > small && large < argb.Height);

		int baseline = 0;
		// An unclosed "<math>" cannot be parsed, and the server is expected to raise the failure
		// as an Exception with a non-empty message.
		var error = Assert.Throws<Exception>(() => server.MathML2Bitmap("<math>", 12f, false, false, Color.Blue, Color.Yellow, 96, ref baseline));
		Assert.NotEmpty(error.Message);
	}

	[Theory, InlineData(true), InlineData(false)]
	public void SaveAsJpegWritesAnImageThatCarriesTheMathML(bool web)
	{
		dynamic server = Server(web);
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
		int baseline = 0;
		server.SaveAsJpeg(file, MathML, 20f, false, false, Color.Black, Color.White, PixelFormat.Format24bppRgb, 96, ref baseline);
		// The baseline is checked against the height of the saved file, as read back from disk.
		using (var image = Image.FromFile(file)) Assert.True(baseline > 0 && baseline < image.Height);
		Assert.Equal(MathML, (string)server.ReadJpegCommentBlock(file));
	}

	[Theory, InlineData(true), InlineData(false)]
	public void DrawFillsOnlyTheRectangle(bool web)
	{
		var bmp = new Bitmap(200, 100, PixelFormat.Format32bppArgb);
		var rect = new Rectangle(50, 20, 120, 60);
		// The new ARGB bitmap starts fully transparent. The rectangle covers x from 50 to 169 and
		// y from 20 to 79, so the points (10,10) and (180,90) lie outside it and must stay 0.
		using (Graphics g = Graphics.FromImage(bmp)) Server(web).Draw(MathML, g, rect, 20f, false, false, Color.Blue, Color.Yellow);
		Assert.True(Has(bmp, Color.Blue, rect) && Has(bmp, Color.Yellow, rect));
		Assert.Equal(0, bmp.GetPixel(10, 10).ToArgb());
		Assert.Equal(0, bmp.GetPixel(180, 90).ToArgb());
	}

	[Theory, InlineData(true), InlineData(false)]
	public void RenderReturnsASizeAndBaselineThatGrowWithTheFont(bool web)
	{
		dynamic server = Server(web);
		using (var bmp = new Bitmap(400, 200))
		using (Graphics g = Graphics.FromImage(bmp))
		{
			int small = 0, large = 0;
			// Both calls draw on the same bitmap. Render takes no colours, so the text is looked
			// for in black.
			Size smallSize = server.Render(MathML, g, 10f, false, false, ref small);
			Size largeSize = server.Render(MathML, g, 30f, false, false, ref large);
			Assert.True(smallSize.Width > 0 && largeSize.Width > smallSize.Width && largeSize.Height > smallSize.Height);
			// The baseline must grow with the font and stay below the height of the larger size.
			Assert.True(small > 0 && large > small && large < largeSize.Height);
			Assert.True(Has(bmp, Color.Black));
		}
	}

	[Theory, InlineData(true), InlineData(false)]
	public void Text2BitmapDrawsTheTextOrFallsBackToWhite(bool web)
	{
		dynamic server = Server(web);
		Bitmap text = server.Text2Bitmap("Hello", "DejaVu Serif", 20f, true, false, Color.Blue, Color.Yellow);
		Assert.True(text.Width > 10 && Has(text, Color.Blue) && Has(text, Color.Yellow));

		// Empty text is expected to give a 10 by 10 white image instead of the colours it is
		// given.
		Bitmap fallback = server.Text2Bitmap("", "DejaVu Serif", 20f, false, false, Color.Blue, Color.Yellow);
		Assert.Equal(new Size(10, 10), fallback.Size);
		Assert.Equal(Color.White.ToArgb(), fallback.GetPixel(5, 5).ToArgb());
	}
}
