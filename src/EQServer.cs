namespace Garlanix.EquationServer
{
	/// <summary>
	/// A class to produce mathematical equations in a web application
	/// e.g. for use on ASP.NET web sites with displaying equations on a server
	/// </summary>
	/// <remarks>
	/// ***************************************************************************************
	/// 
	///  Usage: This Class is NOT designed to be a session-component in a web-application,
	///  i.e. put your one instance in the APPLICATION-scope.
	/// 
	///  Requirements / Dependencies: Either a license file or a ready license document need to
	///  be supplied when the EQServer class is instantiated.
	/// 
	/// ***************************************************************************************
	/// </remarks>
	public class EQServer
	{
		/// <summary>
		/// Instance of the Core Class Assembly
		/// </summary>
		protected internal System.Type ServerType = null;
		/// <summary>
		/// ServerType and ServerInstance stay null when the embedded engine could not be loaded or
		/// created. Every method then skips the engine call and returns its default (empty string,
		/// null bitmap, zero size) without throwing.
		/// </summary>
		protected internal object ServerInstance = null;

		public EQServer(string WebServerLicense_FileLocation)
        {
            // Construction is refused unless HttpContext.Current is set, so the instance must be
            // created while an ASP.NET request context is available.
            if (System.Web.HttpContext.Current == null)
            {
                throw new System.Exception("The class \"EQServer\" may only be used in a .NET web application.");
            }
            string sLicenseString = "";
			bool bError = false;
			string sError = "";
			// A null or empty path is not an error. The engine is still created, with an empty
			// license string.
			if(!(WebServerLicense_FileLocation == null) && WebServerLicense_FileLocation.Length > 0)
			{
				try
				{
					System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
					oXML.Load(WebServerLicense_FileLocation);
					// The whole license document is handed to the engine as one XML string.
					sLicenseString = oXML.OuterXml;
				}
				catch(System.Exception Exp)
				{
					sLicenseString = "";
					bError = true;
					sError = "License file could not be loaded";
					sError += System.Environment.NewLine;
					sError += "from location:\"" + WebServerLicense_FileLocation + "\".";
					sError += System.Environment.NewLine;
					sError += Exp.Message;
				}
			}
			// The engine is created before the stored load error is thrown, so a failed file load
			// still runs ConstructorWeb with an empty license. The caller only ever sees the
			// exception.
			ConstructorWeb(sLicenseString);
			if(bError) {throw new System.Exception(sError);}
		}//EOF Function

		public EQServer(System.Xml.XmlDocument WebServerLicense)
		{
            if (System.Web.HttpContext.Current == null)
            {
                throw new System.Exception("The class \"EQServer\" may only be used in a .NET web application.");
            }
            string sLicenseString = "";
			bool bError = false;
			string sError = "";
			if(!(WebServerLicense == null))
			{
				try
				{
					sLicenseString = WebServerLicense.OuterXml;
				}
				catch(System.Exception Exp)
				{
					sLicenseString = "";
					bError = true;
					sError = "License File could not be loaded";
					sError += System.Environment.NewLine;
					sError += Exp.Message;
				}
			}
			ConstructorWeb(sLicenseString);
			if(bError) {throw new System.Exception(sError);}
		}//EOF Function

		/// <summary>
		/// EQ-Server Class Default Constructor
		/// </summary>
		public EQServer()
		{
            if (System.Web.HttpContext.Current==null)
            {
                throw new System.Exception("The class \"EQServer\" may only be used in a .NET web application.");
            }
            ConstructorWeb("");
        }//EOF Function

		/// <summary>
		/// Creates the engine by reflection from the assembly held by Singleton. Any failure here
		/// is swallowed and leaves ServerType null. The engine constructor
		/// receives four arguments in this order: license string, usage mode (always Runtime here),
		/// this assembly, and the calling assembly or null.
		/// </summary>
		private void ConstructorWeb(string sLicenseString)
		{
			try
			{
				Singleton oS4SAssemblyLoader = Singleton.GetInstance();
				if (!(oS4SAssemblyLoader.m_Assembly==null))
				{
					ServerType = oS4SAssemblyLoader.m_Assembly.GetType("Garlanix.EquationServer_CORE.CEquationServer_CORE");
					object[] args = {sLicenseString,System.ComponentModel.LicenseUsageMode.Runtime,System.Reflection.Assembly.GetExecutingAssembly(),null};
					try
					{
						// If this lookup throws, null is passed in the fourth slot instead.
						args[3] = System.Reflection.Assembly.GetCallingAssembly();
					}
					catch
					{
						args[3] = null;
					}
					// With IgnoreCase false the type name must match exactly. If the type is not
					// found, CreateInstance returns null and ServerInstance stays null.
					ServerInstance = oS4SAssemblyLoader.m_Assembly.CreateInstance("Garlanix.EquationServer_CORE.CEquationServer_CORE", //The case-sensitive name of the type.
						false, // bool IgnoreCase
						System.Reflection.BindingFlags.CreateInstance, // BindingFlags 
						null, // Binder
						args, //The arguments to pass to the constructor.
						System.Globalization.CultureInfo.CurrentCulture, // CultureInfo 
						null // Activation attributes
						);
				}
			}
			catch
			{
				ServerType = null;
			}
		}//EOF Function

		#region "   Save To Harddisk Section   "
		/// <summary>
		/// All EQServer methods lock on the EQServer type, so calls from every instance in the
		/// process run one at a time. The engine's out values travel through the argument array:
		/// after Invoke, slot 9 holds the baseline and slot 10 the error text, matching the
		/// engine's parameter order.
		/// </summary>
		public void SaveAsJpeg(string Filename, string MathML, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor, System.Drawing.Imaging.PixelFormat PixelFormat, int ImgResolution, ref int ImgBaseline)
		{
			string sError = "";
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("SaveAsJpeg");
						if (!(oM==null))
						{
							object[] x={Filename,MathML,FontSize,Bold,Italic,ForeColor,BackColor,PixelFormat,ImgResolution,ImgBaseline,sError};
							oM.Invoke(ServerInstance,x);
							ImgBaseline = (int)x[9];
							sError = (string)x[10];
						}
					}
				}
				catch(System.Exception Exp)
				{
					// Any failure is rethrown as a plain Exception with the engine's own message,
					// unwrapped from the reflection wrapper and kept as the inner exception.
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
				// A non-empty error text from the engine becomes an exception even though Invoke
				// returned normally.
				if(sError.Length > 0) {throw new System.Exception(sError);}
			}
		}//EOF Function

		public string ReadJpegCommentBlock(string Filename)
		{
			string s_out="";
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("ReadJpegCommentBlock");
						if (!(oM==null))
						{
							object[] x={Filename};
							object v=oM.Invoke(ServerInstance,x);
							s_out = (string)v;
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
			}
			return s_out;
		}//EOF Function
		#endregion

		#region "   Global Conversion Functions   "
		/// <summary>
		/// There is no error text for this call. An unavailable engine yields an empty string.
		/// </summary>
		public string TeX2MathML(string TeX_Math)
		{
			string s_out="";
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("TeX2MathML");
						if (!(oM==null))
						{
							object[] x={TeX_Math};
							object v=oM.Invoke(ServerInstance,x);
							s_out = (string)v;
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
			}
			return s_out;
		}//EOF Function

		/// <summary>
		/// Calls the engine method named "MathML2TeX" and returns an empty string if it is
		/// unavailable.
		/// </summary>
		public string MathM2LaTeX(string mathml)
		{
			string s_out="";
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("MathML2TeX");
						if (!(oM==null))
						{
							object[] x={mathml};
							object v=oM.Invoke(ServerInstance,x);
							s_out = (string)v;
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
			}
			return s_out;
		}//EOF Function
		#endregion

		#region "   Get Bitmap   "
		public System.Drawing.Bitmap MathML2Bitmap(string MathML, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor,System.Drawing.Imaging.PixelFormat PixelFormat, int ImgResolution, ref int ImgBaseline)
		{
			string sError = "";
			System.Drawing.Bitmap b_out = null;
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("Bitmap");
						if (!(oM==null))
						{
							// After Invoke, slot 8 holds the baseline and slot 9 the error text.
							object[] x={MathML,FontSize,Bold,Italic,ForeColor,BackColor,PixelFormat,ImgResolution,ImgBaseline,sError};
							object v=oM.Invoke(ServerInstance,x);
							ImgBaseline = (int)x[8];
							sError = (string)x[9];
							b_out = (System.Drawing.Bitmap)v;
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
				if(sError.Length > 0) {throw new System.Exception(sError);}
			}
			return b_out;
		}//EOF Function

		/// <summary>
		/// Same as the overload above, with the pixel format fixed at 32bpp ARGB.
		/// </summary>
		public System.Drawing.Bitmap MathML2Bitmap(string MathML, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor, int ImgResolution, ref int ImgBaseline)
		{
			string sError = "";
			System.Drawing.Bitmap b_out = null;
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("Bitmap");
						if (!(oM==null))
						{
							object[] x={MathML,FontSize,Bold,Italic,ForeColor,BackColor,System.Drawing.Imaging.PixelFormat.Format32bppArgb,ImgResolution,ImgBaseline,sError};
							object v=oM.Invoke(ServerInstance,x);
							ImgBaseline = (int)x[8];
							sError = (string)x[9];
							b_out = (System.Drawing.Bitmap)v;
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
				if(sError.Length > 0) {throw new System.Exception(sError);}
			}
			return b_out;
		}//EOF Function
		#endregion

		/// <summary>
		/// Draw a MathML formula
		/// </summary>
		/// <param name="MathML"></param>
		/// <param name="g">handle to a graphics object</param>
		/// <param name="rect"></param>
		/// <param name="FontSize"></param>
		/// <param name="Bold"></param>
		/// <param name="Italic"></param>
		/// <param name="ForeColor"></param>
		/// <param name="BackColor"></param>
		public void Draw(string MathML, System.Drawing.Graphics g, System.Drawing.Rectangle rect, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor)
		{
			string sError = "";
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("Draw");
						if (!(oM==null))
						{
							object[] x={MathML,g,rect,FontSize,Bold,Italic,ForeColor,BackColor,sError};
							oM.Invoke(ServerInstance,x);
							sError = (string)x[8];
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
				if(sError.Length > 0) {throw new System.Exception(sError);}
			}
		}//EOF Function

		/// <summary>
		/// Draw a MathML formula
		/// </summary>
		/// <param name="MathML"></param>
		/// <param name="g">handle to a graphics object</param>
		/// <param name="FontSize"></param>
		/// <param name="Bold"></param>
		/// <param name="Italic"></param>
		/// <param name="ImgBaseline"></param>
		/// <returns></returns>
		public System.Drawing.Size Render(string MathML, System.Drawing.Graphics g, float FontSize, bool Bold, bool Italic, ref int ImgBaseline)
		{
			string sError = "";
			// Returned unchanged, as 0 by 0, when the engine or its Render method is unavailable.
			System.Drawing.Size o_out = System.Drawing.Size.Empty;
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("Render");
						if (!(oM==null))
						{
							// After Invoke, slot 5 holds the baseline and slot 6 the error text.
							object[] x={MathML,g,FontSize,Bold,Italic,ImgBaseline,sError};
							object v=oM.Invoke(ServerInstance,x);
							ImgBaseline = (int)x[5];
							sError = (string)x[6];
							o_out = (System.Drawing.Size)v;
						}
					}
				}
				catch(System.Exception Exp)
				{
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
				if(sError.Length > 0) {throw new System.Exception(sError);}
			}
			return o_out;
		}//EOF Function


		/// <summary>
		/// Draws plain text with GDI+ only; the engine is not used. Never returns null: any failure
		/// produces a 10 by 10 white bitmap.
		/// </summary>
		public System.Drawing.Bitmap Text2Bitmap(string Text, string FontFamily, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor)
		{
			System.Drawing.Font oFont = null;
			System.Drawing.Graphics oGR = null;
			System.Drawing.Bitmap bmp = null; 
			System.Drawing.SizeF fsize;
			//LOCK//
			lock(typeof(EQServer))
			{
				try
				{
					System.Drawing.FontStyle FS = System.Drawing.FontStyle.Regular;
					if (Bold) {FS = FS | System.Drawing.FontStyle.Bold;}
					if (Italic) {FS = FS | System.Drawing.FontStyle.Italic;}
					oFont = new System.Drawing.Font(FontFamily, FontSize, FS);
					// This throwaway bitmap exists only to obtain a Graphics for MeasureString.
					bmp = new System.Drawing.Bitmap(10, 10);
					oGR = System.Drawing.Graphics.FromImage(bmp); 
					fsize = oGR.MeasureString(Text, oFont);
					oGR.Dispose();
					bmp.Dispose();
					// Measured sizes are truncated, e.g. 52.7 by 18.4 becomes 52 by 18. A
					// dimension below 1 becomes 0, which Bitmap rejects, so the white fallback is
					// used.
					bmp = new System.Drawing.Bitmap((int)(fsize.Width), (int)(fsize.Height));
					oGR = System.Drawing.Graphics.FromImage(bmp);
					// Cleared first so the background is BackColor rather than the transparent
					// default.
					oGR.Clear(BackColor);
					using (System.Drawing.SolidBrush oBrush = new System.Drawing.SolidBrush(ForeColor)) {oGR.DrawString(Text, oFont, oBrush, 0, 0);}
				}
				catch
				{
					bmp = new System.Drawing.Bitmap(10, 10);
					oGR = System.Drawing.Graphics.FromImage(bmp); 
					oGR.Clear(System.Drawing.Color.White); 
				}
				finally
				{
					if (!(oFont==null)) {oFont.Dispose();}
					if (!(oGR==null)) {oGR.Dispose();}
				}
			}
			return bmp;
		}//EOF Function

	}//EOF Class
}//EOF Namespace
