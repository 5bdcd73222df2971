/*
 * Independent helpers used by App and Nastavení, among others. They cover Win32 messaging for
 * reaching the running instance, Base64 image decoding, SHA-1 hex hashing, a web-address check,
 * and symmetric encryption of strings. They also wrap text in an HTML page, format dates as
 * relative Czech text, give message-box shortcuts and animate a progress bar. The only state is
 * the static key, the weekday names and the registered message id.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace RSS_čtečka.Třídy;

internal static class StatickéMetody
{
	/// <summary>
	/// The well-known broadcast handle: PostMessage to it reaches every top-level window.
	/// </summary>
	public const int HWND_BROADCAST = 65535;

	/// <summary>
	/// RegisterWindowMessage returns the same id for the same name in every process, which lets a
	/// second instance signal the first.
	/// </summary>
	public static readonly int WM_SHOWME = RegisterWindowMessage("{2CEC2B02-977B-47DF-8305-FEEC7219AD1B}");

	/// <summary>
	/// A fixed key shared by Zašifruj and Rozšifruj; text encrypted with it can only be read back
	/// with the same key.
	/// </summary>
	private static byte[] Klíč = new byte[]
	{
		0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
		0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10
	};

	/// <summary>
	/// Indexed by DayOfWeek, which starts at Sunday = 0, so the order must stay Sunday first.
	/// </summary>
	private static string[] DnyVTýdnu = new string[] { "neděle", "pondělí", "úterý", "středa", "čtvrtek", "pátek", "sobota" };

	[DllImport("user32")]
	public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

	[DllImport("user32")]
	public static extern int RegisterWindowMessage(string message);

	/// <summary>
	/// Returns null for blank input and for any decoding or image error, so callers must handle
	/// null rather than exceptions.
	/// </summary>
	public static BitmapImage Base64ToImage(string base64)
	{
		try
		{
			if (string.IsNullOrWhiteSpace(base64))
			{
				return null;
			}
			byte[] data = Convert.FromBase64String(base64);
			BitmapImage obrázek = null;
			using (MemoryStream memoryStream = new MemoryStream(data, 0, data.Length))
			{
				obrázek = new BitmapImage();
				obrázek.BeginInit();
				obrázek.StreamSource = memoryStream;
				// OnLoad makes the image read all pixels during EndInit, which is required because
				// the stream is disposed right after.
				obrázek.CacheOption = BitmapCacheOption.OnLoad;
				obrázek.EndInit();
			}
			return obrázek;
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static string SHA1(string vstup)
	{
		if (string.IsNullOrEmpty(vstup))
		{
			throw new ArgumentNullException("Řetězec nesmí být prázdný.");
		}
		// BitConverter gives dash-separated uppercase pairs. Removing the dashes and lowering the
		// case yields 40 lowercase hex characters.
		return BitConverter.ToString(new SHA1CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(vstup))).Replace("-", "").ToLowerInvariant();
	}

	public static string HashŘetězců(params string[] řetězce)
	{
		if (řetězce.Length == 0)
		{
			throw new ArgumentNullException("Musíte zadat alespoň jeden řetězec.");
		}
		// Joins the parts with a newline before hashing, so the parts a and b are hashed as the
		// single text a, newline, b.
		return SHA1(string.Join("\n", řetězce));
	}

	public static bool JeWebováAdresa(string adresa)
	{
		// Only absolute http, https or mailto URIs pass; a relative path or an ftp address returns
		// false.
		return Uri.TryCreate(adresa, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
	}

	/// <summary>
	/// Text is encoded as UTF-16, encrypted with Triple DES in ECB mode with PKCS7 padding, and
	/// returned as Base64, the form Rozšifruj expects.
	/// </summary>
	public static string Zašifruj(string text)
	{
		byte[] bytes = Encoding.Unicode.GetBytes(text);
		TripleDESCryptoServiceProvider šifra = new TripleDESCryptoServiceProvider
		{
			Key = Klíč,
			Mode = CipherMode.ECB,
			Padding = PaddingMode.PKCS7
		};
		byte[] zašifrováno = šifra.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
		šifra.Clear();
		return Convert.ToBase64String(zašifrováno);
	}

	public static string Rozšifruj(string text)
	{
		// Input must be Base64 produced by Zašifruj; otherwise Convert or the decryptor throws,
		// and the caller has to deal with it.
		byte[] data = Convert.FromBase64String(text);
		TripleDESCryptoServiceProvider šifra = new TripleDESCryptoServiceProvider
		{
			Key = Klíč,
			Mode = CipherMode.ECB,
			Padding = PaddingMode.PKCS7
		};
		byte[] bytes = šifra.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
		šifra.Clear();
		return Encoding.Unicode.GetString(bytes);
	}

	public static string FormátujHTMLText()
	{
		return FormátujHTMLText(string.Empty);
	}

	public static string FormátujHTMLText(string text)
	{
		return FormátujHTMLText(text, null);
	}

	/// <summary>
	/// Builds the page by concatenation and inserts text as raw HTML. A base element is added only
	/// when odkaz is given, so that relative links resolve against it.
	/// </summary>
	public static string FormátujHTMLText(string text, Uri odkaz)
	{
		string html = "<html>\n";
		html += "<head>\n";
		html += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n";
		if (odkaz != null)
		{
			html = html + "<base href=\"" + odkaz.AbsoluteUri + "\">\n";
		}
		html += "<style type=\"text/css\">\n";
		html += "body { font-size: 13px; font-family: Tahoma; text-align: justify; }\n";
		html += "a, a:visited { color: #2020FF; }\n";
		html += "a:hover { color: #FF2020; }\n";
		html += "h1 { text-align: center; font-size: 15px; }\n";
		html += "table.tabulka { width: 100%; height: 100%; font-size: 13px; text-align: center; font-style: italic; }\n";
		html += "</style>\n";
		html += "</head>\n";
		html += "<body scroll=\"auto\" oncontextmenu=\"return false;\">\n";
		// Null or empty text shows a centred placeholder table instead of an empty body.
		if (string.IsNullOrEmpty(text))
		{
			html += "<table border=\"0\" class=\"tabulka\"><tr><td>Žádná položka není vybrána.</td></tr></table>\n";
		}
		else
		{
			html += text;
		}
		html += "</body>\n";
		return html + "</html>";
	}

	public static string ToRelativeString(this DateTime datum)
	{
		// The time is formatted before the date is truncated, because the comparisons below need
		// midnight values.
		string čas = datum.ToString("H:mm");
		DateTime dnes = DateTime.Now.Date;
		datum = datum.Date;
		if (dnes == datum)
		{
			return "dnes, " + čas;
		}
		if (dnes.AddDays(-1) == datum)
		{
			return "včera, " + čas;
		}
		// Past dates up to six days back get the weekday name; a time 3 days ago at 14:07 gives
		// that weekday, a comma and 14:07.
		if (dnes.AddDays(-6) <= datum)
		{
			return DnyVTýdnu[(int)datum.DayOfWeek] + ", " + čas;
		}
		if (dnes.Year != datum.Year)
		{
			return datum.ToString("d.M.yyyy") + " " + čas;
		}
		return datum.ToString("d.M.") + " " + čas;
	}

	/// <summary>
	/// Shortcuts over MessageBox.Show with a warning caption and an exclamation icon as defaults;
	/// the overloads that take buttons return the user's choice.
	/// </summary>
	public static void ZpracováníVýjimky(string zpráva)
	{
		MessageBox.Show(zpráva, "Varování", MessageBoxButton.OK, MessageBoxImage.Exclamation);
	}

	public static void ZpracováníVýjimky(string nadpis, string zpráva)
	{
		MessageBox.Show(zpráva, nadpis, MessageBoxButton.OK, MessageBoxImage.Exclamation);
	}

	public static void ZpracováníVýjimky(string nadpis, string zpráva, MessageBoxImage obrázek)
	{
		MessageBox.Show(zpráva, nadpis, MessageBoxButton.OK, obrázek);
	}

	public static MessageBoxResult ZpracováníVýjimky(string nadpis, string zpráva, MessageBoxButton tlačítka)
	{
		return MessageBox.Show(zpráva, nadpis, tlačítka, MessageBoxImage.Exclamation);
	}

	public static MessageBoxResult ZpracováníVýjimky(string nadpis, string zpráva, MessageBoxButton tlačítka, MessageBoxImage obrázek)
	{
		return MessageBox.Show(zpráva, nadpis, tlačítka, obrázek);
	}

	/// <summary>
	/// Animates Value to procenta over 500 ms with a sine ease-out. The animation holds its end
	/// value, so it overrides later direct assignments to Value until another animation replaces
	/// it.
	/// </summary>
	public static void SetPercent(this ProgressBar progressBar, double procenta)
	{
		DoubleAnimation animation = new DoubleAnimation(procenta, TimeSpan.FromMilliseconds(500))
		{
			EasingFunction = new SineEase
			{
				EasingMode = EasingMode.EaseOut
			}
		};
		progressBar.BeginAnimation(RangeBase.ValueProperty, animation);
	}
}
