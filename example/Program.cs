// Turns a TeX formula into MathML, saves it as a JPEG and reads it back, through winFormsEQServer.
// Usage: mono Example.exe "x^2+\frac{1}{2}" formula.jpg
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Garlanix.EquationServer;

class Program
{
	static void Main(string[] args)
	{
		var server = new winFormsEQServer();
		string mathML = server.TeX2MathML(args[0]);
		Console.WriteLine("MathML:   " + mathML);
		int baseline = 0;
		server.SaveAsJpeg(args[1], mathML, 24f, false, false, Color.Black, Color.White, PixelFormat.Format24bppRgb, 96, ref baseline);
		Console.WriteLine("Baseline: " + baseline);
		Console.WriteLine("Comment:  " + server.ReadJpegCommentBlock(args[1]));
		Console.WriteLine("TeX:      " + server.MathM2LaTeX(mathML));
	}
}
