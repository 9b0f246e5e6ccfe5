using System;
using System.Drawing;
using System.ComponentModel;

namespace Garlanix.EquationServer
{
	/// <summary>
	/// A class to produce mathematical equations in a Windows Forms Application
	/// </summary>
	/// <remarks>
	/// ***************************************************************************************
	/// 
	///  Usage: This Class is NOT designed to be used in a web application, e.g. ASP.NET.
	///  Use a private/internal instance per thread/service instead!
	/// 
	///  Requirements / Dependencies: A license is obtained through the license provider
	///  when the above class is instantiated.
	/// 
	///  Which license to supply:	DESIGN-VS.NET: Install your developer license file
	///  								into the install directory.
	/// 
	/// ***************************************************************************************
	/// </remarks>
	[LicenseProvider(typeof(Garlanix.EquationServer.Licensing.EquationServerLicenseProvider))]
	public class winFormsEQServer
	{
		/// <summary>
		/// Instance Of "Equation Server" Class Assembly
		/// </summary>
		protected internal System.Type ServerType = null;
		/// <summary>
		/// Null when the engine could not be created. All methods then return defaults without
		/// calling it.
		/// </summary>
		protected internal object ServerInstance = null;

		public winFormsEQServer()
		{
            // The reverse of EQServer's guard: construction is refused while an ASP.NET request
            // context exists.
            if (System.Web.HttpContext.Current != null)
            {
                throw new System.Exception("The class \"winFormsEQServer\" may not be used in a web application.");
            }
            string sLicenseString = "";
			Singleton oS4SAssemblyLoader = Singleton.GetInstance();
			if (!(oS4SAssemblyLoader.m_Assembly==null))
			{
				Garlanix.EquationServer.Licensing.EquationServerLicense oLicense = null;
				try
				{
					// Validate asks the provider named in the LicenseProvider attribute.
					// Exceptions are swallowed, leaving an empty license string.
					oLicense = (Garlanix.EquationServer.Licensing.EquationServerLicense)(System.ComponentModel.LicenseManager.Validate(typeof(winFormsEQServer),this));
					if (!(oLicense==null)) 
					{
						sLicenseString=oLicense.LicenseKey;
					}
				}
				catch
				{
				}

				ServerType = oS4SAssemblyLoader.m_Assembly.GetType("Garlanix.EquationServer_CORE.CEquationServer_CORE");
				// The engine receives the current context's usage mode: Designtime inside a
				// designer, Runtime otherwise.
				object[] args = {sLicenseString,System.ComponentModel.LicenseManager.CurrentContext.UsageMode,System.Reflection.Assembly.GetExecutingAssembly(),null};
				try
				{
					args[3] = System.Reflection.Assembly.GetCallingAssembly();
				}
				catch
				{
					args[3] = null;
				}
				try
				{
				// Errors from engine creation and from saving the design-time key are both
				// swallowed by the outer catch. An engine that was not created clears ServerType.
				ServerInstance = oS4SAssemblyLoader.m_Assembly.CreateInstance("Garlanix.EquationServer_CORE.CEquationServer_CORE", //The case-sensitive name of the type.
					false,
					System.Reflection.BindingFlags.CreateInstance,
					null,
					args,
					System.Globalization.CultureInfo.CurrentCulture,
					null // Activation attributes
					);

				// At design time the engine's Distribution_LicenseString is saved as the license
				// key for winFormsEQServer. At runtime, GetLicense reads this key back through
				// GetSavedLicenseKey. If the property is missing or returns null, an empty string
				// is saved.
				if (System.ComponentModel.LicenseManager.CurrentContext.UsageMode==System.ComponentModel.LicenseUsageMode.Designtime)
				{
					string s="";
					try
					{
						if (!(ServerType==null))
						{
							System.Reflection.PropertyInfo opi=ServerType.GetProperty("Distribution_LicenseString");
							if (!(opi==null))
							{
								System.Reflection.MethodInfo m=opi.GetGetMethod();
								if (!(m==null))
								{
									object v=m.Invoke(ServerInstance,null);
									if (!(v==null))
									{
										s=(string)v;
									}
								}
							}
						}
					}
					catch
					{
					}
					System.ComponentModel.LicenseManager.CurrentContext.SetSavedLicenseKey(typeof(winFormsEQServer), s);
				}
				}
				catch
				{
					if (ServerInstance==null) {ServerType = null;}
				}
			}
		}//EOF Function

		#region "   Save To Harddisk Section   "
		/// <summary>
		/// All winFormsEQServer methods lock on the winFormsEQServer type, so calls from every
		/// instance run one at a time. After Invoke, slot 9 holds the baseline and slot 10 the
		/// error text.
		/// </summary>
		public void SaveAsJpeg(string Filename, string MathML, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor, System.Drawing.Imaging.PixelFormat PixelFormat, int ImgResolution, ref int ImgBaseline)
		{
			string sError = "";
			//LOCK//
			lock(typeof(winFormsEQServer))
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
					// The engine's own error is kept, unwrapped from the reflection wrapper.
					throw new System.Exception((Exp.InnerException ?? Exp).Message, Exp.InnerException ?? Exp);
				}
				// A non-empty error text from the engine is turned into an exception.
				if(sError.Length > 0) {throw new System.Exception(sError);}
			}
		}//EOF Function

		public string ReadJpegCommentBlock(string Filename)
		{
			string s_out="";
			//LOCK//
			lock(typeof(winFormsEQServer))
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
		/// Returns an empty string if the engine or its TeX2MathML method is unavailable.
		/// </summary>
		public string TeX2MathML(string TeX_Math)
		{
			string s_out="";
			//LOCK//
			lock(typeof(winFormsEQServer))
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
			lock(typeof(winFormsEQServer))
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
			lock(typeof(winFormsEQServer))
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
			lock(typeof(winFormsEQServer))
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
			lock(typeof(winFormsEQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("Draw");
						if (!(oM==null))
						{
							// Draw only reports back the error text, in slot 8.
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
			System.Drawing.Size o_out = System.Drawing.Size.Empty;
			//LOCK//
			lock(typeof(winFormsEQServer))
			{
				try
				{
					if (!(ServerType==null))
					{
						System.Reflection.MethodInfo oM=ServerType.GetMethod("Render");
						if (!(oM==null))
						{
							// After Invoke, slot 5 holds the baseline and slot 6 the error text.
							// The size is returned as 0 by 0 if the engine is unavailable.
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
		/// GDI+ only, without the engine. A measured size truncated to 0 or any other failure
		/// returns a 10 by 10 white bitmap instead of null.
		/// </summary>
		public System.Drawing.Bitmap Text2Bitmap(string Text, string FontFamily, float FontSize, bool Bold, bool Italic, System.Drawing.Color ForeColor, System.Drawing.Color BackColor)
		{
			System.Drawing.Font oFont = null;
			System.Drawing.Graphics oGR = null;
			System.Drawing.Bitmap bmp = null; 
			System.Drawing.SizeF fsize;
			//LOCK//
			lock(typeof(winFormsEQServer))
			{
				try
				{
					// Bold and Italic are added to Regular as flags.
					System.Drawing.FontStyle FS = System.Drawing.FontStyle.Regular;
					if (Bold) {FS = FS | System.Drawing.FontStyle.Bold;}
					if (Italic) {FS = FS | System.Drawing.FontStyle.Italic;}
					oFont = new System.Drawing.Font(FontFamily, FontSize, FS);
					bmp = new System.Drawing.Bitmap(10, 10);
					oGR = System.Drawing.Graphics.FromImage(bmp); 
					fsize = oGR.MeasureString(Text, oFont);
					oGR.Dispose();
					bmp.Dispose();
					bmp = new System.Drawing.Bitmap((int)(fsize.Width), (int)(fsize.Height));
					oGR = System.Drawing.Graphics.FromImage(bmp);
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



namespace Licensing
{	
	#region "   License System Section   "
	/// <summary>
	/// Holds the key string and the usage mode it was issued for. There are no resources to release
	/// in Dispose.
	/// </summary>
	internal class EquationServerLicense : License
	{
		private System.ComponentModel.LicenseUsageMode m_LicenseUsageMode;
		private string m_LicenseString="";

		public EquationServerLicense(string key, LicenseUsageMode licenseUsageMode)
		{
			m_LicenseUsageMode = licenseUsageMode;
			m_LicenseString = key;
		}

		public LicenseUsageMode LicenseMode
		{
			get { return m_LicenseUsageMode;}
		}

		public override void Dispose()
		{
		}

		public override string LicenseKey
		{
			get { return m_LicenseString;}
		}
	}

	internal class EquationServerLicenseProvider : LicenseProvider
	{
		public EquationServerLicenseProvider()
		{
		}

		/// <summary>
		/// Always returns a license object, never null, and lets no exception escape. At runtime
		/// the key is the one saved at design time. At design time it is read from the developer
		/// license file. If nothing is found, the key is an empty string.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, Object instance, bool allowExceptions)
		{
			EquationServerLicense oLicense = null;
			string sSavedLicenseString="";

			if (context.UsageMode==LicenseUsageMode.Runtime)
			{
				try
				{
					// Passing null as the resource assembly lets the context use its default
					// lookup.
					sSavedLicenseString = context.GetSavedLicenseKey(typeof(winFormsEQServer),null);
				}
				catch
				{
				}
			}
			else //Usage-Mode is set to design
			{
				try
				{
					//Determine install directory
						string installDir="";
						// The InstallPath value under CurrentUser is tried first. LocalMachine is
						// consulted only if that gives null or an empty string.
						string dohInstalldir="";
						try
						{
							Microsoft.Win32.RegistryKey oCUR = Microsoft.Win32.Registry.CurrentUser;
							Microsoft.Win32.RegistryKey oKey = oCUR.OpenSubKey(@"Software\EquationServer");
							if (!(oKey==null))
							{
								dohInstalldir=(string)(oKey.GetValue("InstallPath"));
							}
						}
						catch
						{
						}
						if (dohInstalldir==null || dohInstalldir.Length==0)
						{
							try
							{
								Microsoft.Win32.RegistryKey oCUR = Microsoft.Win32.Registry.LocalMachine;
								Microsoft.Win32.RegistryKey oKey = oCUR.OpenSubKey(@"Software\EquationServer");
								if (!(oKey==null))
								{
									dohInstalldir=(string)(oKey.GetValue("InstallPath"));
								}
							}
							catch
							{
							}
						}
						try
						{
							if (dohInstalldir.Length > 0 || System.IO.Directory.Exists(dohInstalldir))
							{
								installDir = dohInstalldir;
							}
							else
							{
								// Used only when the registry yields an empty path. A null path
								// throws on Length and leaves installDir empty, so no file is
								// read.
								installDir = System.Environment.CurrentDirectory;
							}
						}
						catch
						{
						}

					string developerLicensePath="";
					// The developer license must sit directly in the install directory under
					// exactly this name.
					string developerLicenseFilename = "EquationServer_DeveloperLicense.xml";
					if (System.IO.Directory.Exists(installDir))
					{
						developerLicensePath = installDir+@"\"+developerLicenseFilename;
						if (System.IO.File.Exists(developerLicensePath))
						{
							System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
							// A malformed file throws here and is swallowed, leaving the key
							// empty.
							oXML.Load(developerLicensePath);
							sSavedLicenseString = oXML.OuterXml;
						}
					}
				}
				catch
				{
				}
			}
			// The usage mode of the context is recorded with whatever key was found.
			oLicense = new EquationServerLicense(sSavedLicenseString,context.UsageMode);
			return oLicense;
		}//EOF Function

		protected virtual bool IsKeyValid(string key, Type type)
		{
			return true;
		}
	}//EOF Class
	#endregion
}//EOF Namespace

	#region "   CRYPTO DATA SECTION   "
	/// <summary>
	/// DES decryption of the embedded engine bytes. Decrypt returns null on any failure instead of
	/// throwing.
	/// </summary>
	class DesDecryptor
	{
		/// <summary>
		/// Creates a DES algorithm with a key derived from the given string
		/// and decrypts the passed data
		/// </summary>
		/// <param name="data"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public byte[] Decrypt(byte[] data, string key) 
		{  
			byte[] bytes_out = null;
			byte[] mykey=null;
			System.Security.Cryptography.SymmetricAlgorithm mycsp = null;
			System.Security.Cryptography.ICryptoTransform decrypt = null;
			System.IO.MemoryStream ms = null;
			System.Security.Cryptography.CryptoStream cs = null;

			try
			{
				//Instantiate a new DES Algorithm to decrypt the data
				mycsp = new System.Security.Cryptography.DESCryptoServiceProvider();
				
				// The same derived bytes are assigned to both Key and IV.
				mykey = GetKeyBytes(key, mycsp);
				
				//Set the key
				mycsp.Key = mykey;
				//Set the initialization vector
				mycsp.IV = mykey;
            
				//Create a decryptor to perform the stream transform
				decrypt = mycsp.CreateDecryptor();
				//Prepare for decrypted content stream
				ms = new System.IO.MemoryStream(); 
				
				//Create crypto stream set to write and do a DES decryption transform on incoming bytes
				cs = new System.Security.Cryptography.CryptoStream(ms, decrypt, System.Security.Cryptography.CryptoStreamMode.Write);

				//Write the encrypted data to the crypto stream
				cs.Write(data, 0, data.Length);
				bytes_out = ms.ToArray();
			}
			catch
			{
			}
			finally
			{
				// Each cleanup step has its own try because any of these objects may still be null
				// if setup failed early.
				try{cs.FlushFinalBlock();}catch{}
				try{cs.Close();}catch{}
				try{mycsp.Clear();}catch{}
				try{ms.Close();}catch{}
				ms=null;
				mycsp=null;
				cs=null;
			}
			return bytes_out; 
		}//EOF Function
		
		/// <summary>
		/// Utility function to use key's data appropriately 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="algorithm"></param>
		/// <returns></returns>
		private byte[] GetKeyBytes(string key, System.Security.Cryptography.SymmetricAlgorithm algorithm) 
		{
			// DES allows exactly 64 bits, so the key is forced to 8 characters. A short key gets
			// 1, 2, 3 ... appended, so "abc" becomes "abc12345". A long key is cut from the end,
			// so 16 characters keep only the first 8. The check counts characters as bytes, which
			// holds for the ASCII encoding used below.
			try
			{
				//Ok we need ot check the size of the key:
				if (algorithm.LegalKeySizes.Length > 0)
				{
					int MinKeySize = algorithm.LegalKeySizes[0].MinSize; //One byte has 8 bits
					int MaxKeySize = algorithm.LegalKeySizes[0].MaxSize; 
					int counter=1;	
					while (key.Length*8< MinKeySize)
					{
						key += counter.ToString();
						counter++;
					}

					while (key.Length*8 > MaxKeySize)
					{
						key = key.Substring(0,key.Length-1);
					}
				}
	
				//Create an ASCII encoding to obtain the string as byte array.
				System.Text.Encoding ascii = System.Text.Encoding.ASCII; 
				return ascii.GetBytes(key); 
			}
			catch
			{
				// A one-byte key is not a legal DES key size, so setting it fails and Decrypt
				// returns null.
				return new byte[1];
			}
		}//EOF Function
	}//EOF Class
	#endregion

	#region "   OLD ASSEMBLY LOADING   "
	/// <summary>
	/// Loads the engine assembly once per process. The single instance is built during type
	/// initialization, which the CLR runs once. m_Assembly stays null if the resource is missing or
	/// decryption or loading fails.
	/// </summary>
	sealed class Singleton
	{
		static readonly Singleton instance = new Singleton();

		// Explicit static constructor to tell C# compiler
		// not to mark type as beforefieldinit
		static Singleton(){}
		public System.Reflection.Assembly m_Assembly = null;

		Singleton()
		{
			System.Reflection.Assembly Asm = System.Reflection.Assembly.GetExecutingAssembly();
			System.IO.Stream stream = null;
			byte[] bytes=null;
			// The resource name is this assembly's simple name followed by ".c".
			stream = Asm.GetManifestResourceStream(Asm.GetName().Name + ".c");

			try
			{
				if (!(stream==null))
				{
					bytes = new byte[stream.Length];
					stream.Read(bytes, 0, (int)stream.Length); 
					// The key is this assembly's public key token as lowercase hex without dashes:
					// 8 bytes give 16 characters, which GetKeyBytes cuts to the first 8.
					// Re-signing the assembly with a different key therefore changes the key.
					m_Assembly = System.Reflection.Assembly.Load(new DesDecryptor().Decrypt(bytes,System.BitConverter.ToString(Asm.GetName().GetPublicKeyToken()).Replace("-","").ToLower()));
				}
			}
			catch
			{
			}
			finally
			{
				try
				{
					bytes = null;
					// Close is wrapped in try because stream is null when the resource was not
					// found.
					stream.Close();
				}
				catch
				{
				}
			}
		}

		public static Singleton GetInstance()
		{
			return instance;
		}
	}//EOF Class
	#endregion
}//EOF Namespace
