/*
 * Holds the user settings and stores them in an INI file in the main window's data folder, using
 * the Win32 private-profile functions. The autostart flag lives in the current user's Run registry
 * key instead. Načti starts from the constructor defaults, overwrites every value the file
 * supplies in a usable form, then clamps or repairs inconsistent ones. Ulož writes every value
 * back section by section and sets or removes the Run entry. The sync password goes through the
 * shared encryption helpers in both directions, and Clone gives a copy with its own sync settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RSS_čtečka.Okna;

namespace RSS_čtečka.Třídy;

internal class Nastavení : ICloneable
{
	/// <summary>
	/// Writes one key under one section of the named INI file, creating the file and section when
	/// needed. The W entry point with CharSet.Unicode keeps the Czech section and key names intact.
	/// </summary>
	[DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
	private static extern int WritePrivateProfileString(string lpSection, string lpKey, string lpValue, string lpFileName);

	/// <summary>
	/// Copies the value of a key into the caller's buffer of nSize characters, or copies the
	/// default when the key is absent.
	/// </summary>
	[DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
	private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

	/// <summary>
	/// File name only; Zapiš and Přečti prefix it with HlavníOkno.SložkaSDaty.
	/// </summary>
	public static string JménoSouboru => "nastaveni.ini";

	public bool Start_AktualizaceKanálů { get; set; }

	public bool Start_AutoStart { get; set; }

	public bool Start_KontrolaAktualizací { get; set; }

	public bool Start_MiniAutoStart { get; set; }

	public bool Start_MiniNormalStart { get; set; }

	public bool Okno_MiniKlikKřížek { get; set; }

	public bool Okno_MiniKlikMini { get; set; }

	public bool Okno_UkládáníRozložení { get; set; }

	public bool Okno_UkládáníRozměrů { get; set; }

	public bool Rozměry_OknoMaximalizováno { get; set; }

	public short Rozměry_ŠířkaOkna { get; set; }

	public short Rozměry_VýškaOkna { get; set; }

	public short Rozložení_ŘádekPoložka { get; set; }

	public short Rozložení_ŘádekPoložky { get; set; }

	public short Rozložení_SloupecKanály { get; set; }

	public short Rozložení_SloupecPoložky { get; set; }

	public bool Kanály_AutoAktualizace { get; set; }

	public byte Kanály_IntervalHod { get; set; }

	public byte Kanály_IntervalMin { get; set; }

	public byte Kanály_Timeout { get; set; }

	public TimeSpan Kanály_ČasStaréPoložky { get; set; }

	public bool Menu_SkrytéPoložky { get; set; }

	public bool Vyhledávání_VelikostPísmen { get; set; }

	public bool Vyhledávání_RegulárníVýrazy { get; set; }

	public bool Vyhledávání_ZobrazenéPoložky { get; set; }

	public bool Vyhledávání_VšechnyPoložky { get; set; }

	public bool Vyhledávání_Autor { get; set; }

	public bool Vyhledávání_Popis { get; set; }

	public bool Vyhledávání_Titulek { get; set; }

	public bool Synchronizace_Synchronizovat { get; set; }

	public NastaveníSynchronizace Synchronizace_Nastavení { get; set; }

	/// <summary>
	/// A writable handle to the current user's Run key, opened for every instance, including each
	/// one Načti creates. The value named "RSS ctecka" in this key is the only store of the
	/// autostart flag.
	/// </summary>
	private RegistryKey klíč = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true);

	/// <summary>
	/// Načti keeps these defaults for any key that is missing or fails to parse, so changing one
	/// changes what a fresh installation starts with.
	/// </summary>
	public Nastavení()
	{
		Start_AktualizaceKanálů = true;
		Start_AutoStart = false;
		Start_KontrolaAktualizací = true;
		Start_MiniAutoStart = true;
		Start_MiniNormalStart = false;
		Okno_MiniKlikKřížek = true;
		Okno_MiniKlikMini = false;
		Okno_UkládáníRozložení = false;
		Okno_UkládáníRozměrů = false;
		Rozměry_OknoMaximalizováno = false;
		Rozměry_ŠířkaOkna = 970;
		Rozměry_VýškaOkna = 645;
		Rozložení_ŘádekPoložka = 11;
		Rozložení_ŘádekPoložky = 10;
		Rozložení_SloupecKanály = 5;
		Rozložení_SloupecPoložky = 11;
		Kanály_AutoAktualizace = true;
		Kanály_IntervalHod = 0;
		Kanály_IntervalMin = 30;
		Kanály_Timeout = 30;
		Kanály_ČasStaréPoložky = TimeSpan.Zero;
		Menu_SkrytéPoložky = false;
		Vyhledávání_VelikostPísmen = true;
		Vyhledávání_RegulárníVýrazy = false;
		Vyhledávání_ZobrazenéPoložky = true;
		Vyhledávání_VšechnyPoložky = false;
		Vyhledávání_Autor = true;
		Vyhledávání_Popis = true;
		Vyhledávání_Titulek = true;
		Synchronizace_Synchronizovat = false;
		Synchronizace_Nastavení = new NastaveníSynchronizace();
	}

	/// <summary>
	/// Each group below becomes one INI section. Values use ToString, so booleans are stored as
	/// True or False, which is exactly what Načti compares against.
	/// </summary>
	public void Ulož()
	{
		Dictionary<string, string> startAplikace = new Dictionary<string, string>
		{
			{
				"AktualizaceKanálů",
				Start_AktualizaceKanálů.ToString()
			},
			{
				"KontrolaAktualizací",
				Start_KontrolaAktualizací.ToString()
			},
			{
				"MiniAutoStart",
				Start_MiniAutoStart.ToString()
			},
			{
				"MiniNormalStart",
				Start_MiniNormalStart.ToString()
			}
		};
		Dictionary<string, string> okno = new Dictionary<string, string>
		{
			{
				"MiniKlikKřížek",
				Okno_MiniKlikKřížek.ToString()
			},
			{
				"MiniKlikMini",
				Okno_MiniKlikMini.ToString()
			},
			{
				"UkládáníRozložení",
				Okno_UkládáníRozložení.ToString()
			},
			{
				"UkládáníRozměrů",
				Okno_UkládáníRozměrů.ToString()
			}
		};
		Dictionary<string, string> rozměry = new Dictionary<string, string>
		{
			{
				"OknoMaximalizováno",
				Rozměry_OknoMaximalizováno.ToString()
			},
			{
				"ŠířkaOkna",
				Rozměry_ŠířkaOkna.ToString()
			},
			{
				"VýškaOkna",
				Rozměry_VýškaOkna.ToString()
			}
		};
		Dictionary<string, string> rozložení = new Dictionary<string, string>
		{
			{
				"ŘádekPoložka",
				Rozložení_ŘádekPoložka.ToString()
			},
			{
				"ŘádekPoložky",
				Rozložení_ŘádekPoložky.ToString()
			},
			{
				"SloupecKanály",
				Rozložení_SloupecKanály.ToString()
			},
			{
				"SloupecPoložky",
				Rozložení_SloupecPoložky.ToString()
			}
		};
		// ČasStaréPoložky is stored in TimeSpan's constant format, such as 2.03:00:00 for two days
		// and three hours, which TimeSpan.TryParse in Načti reads back.
		Dictionary<string, string> kanály = new Dictionary<string, string>
		{
			{
				"AutoAktualizace",
				Kanály_AutoAktualizace.ToString()
			},
			{
				"IntervalHod",
				Kanály_IntervalHod.ToString()
			},
			{
				"IntervalMin",
				Kanály_IntervalMin.ToString()
			},
			{
				"Timeout",
				Kanály_Timeout.ToString()
			},
			{
				"ČasStaréPoložky",
				Kanály_ČasStaréPoložky.ToString()
			}
		};
		Dictionary<string, string> menu = new Dictionary<string, string>
		{
			{
				"SkrytéPoložky",
				Menu_SkrytéPoložky.ToString()
			}
		};
		Dictionary<string, string> vyhledávání = new Dictionary<string, string>
		{
			{
				"VelikostPísmen",
				Vyhledávání_VelikostPísmen.ToString()
			},
			{
				"RegulárníVýrazy",
				Vyhledávání_RegulárníVýrazy.ToString()
			},
			{
				"ZobrazenéPoložky",
				Vyhledávání_ZobrazenéPoložky.ToString()
			},
			{
				"VšechnyPoložky",
				Vyhledávání_VšechnyPoložky.ToString()
			},
			{
				"Autor",
				Vyhledávání_Autor.ToString()
			},
			{
				"Popis",
				Vyhledávání_Popis.ToString()
			},
			{
				"Titulek",
				Vyhledávání_Titulek.ToString()
			}
		};
		string heslo = Synchronizace_Nastavení.PřihlašovacíÚdaje.Password;
		try
		{
			// The password is encrypted only when it has visible characters; an empty or
			// whitespace value is written unchanged.
			if (!string.IsNullOrWhiteSpace(heslo))
			{
				heslo = StatickéMetody.Zašifruj(heslo);
			}
		}
		catch (Exception ex)
		{
			StatickéMetody.ZpracováníVýjimky("Chyba při ukládání hesla k FTP:\n" + ex.Message);
		}
		Dictionary<string, string> synchronizace = new Dictionary<string, string>
		{
			{
				"Synchronizovat",
				Synchronizace_Synchronizovat.ToString()
			},
			{
				"Server",
				Synchronizace_Nastavení.Server
			},
			{
				"Jméno",
				Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName
			},
			{ "Heslo", heslo },
			{
				"Složka",
				Synchronizace_Nastavení.Složka
			},
			{
				"PasivníRežim",
				Synchronizace_Nastavení.PasivníRežim.ToString()
			}
		};
		// These section names must match the sekce strings in Načti, or the saved values will not
		// be found on load.
		Dictionary<string, Dictionary<string, string>> všechnySekce = new Dictionary<string, Dictionary<string, string>>();
		všechnySekce.Add("StartAplikace", startAplikace);
		všechnySekce.Add("Okno", okno);
		všechnySekce.Add("Rozměry", rozměry);
		všechnySekce.Add("Rozložení", rozložení);
		všechnySekce.Add("Kanály", kanály);
		všechnySekce.Add("Menu", menu);
		všechnySekce.Add("Vyhledávání", vyhledávání);
		všechnySekce.Add("Synchronizace", synchronizace);
		foreach (KeyValuePair<string, Dictionary<string, string>> sekce in všechnySekce)
		{
			foreach (KeyValuePair<string, string> záznam in sekce.Value)
			{
				Zapiš(sekce.Key, záznam.Key, záznam.Value);
			}
		}
		// AutoStart is not part of the INI data. It is written as a Run value holding the quoted
		// executable path plus /autostart, and removed otherwise, with no error if it is already
		// absent.
		if (Start_AutoStart)
		{
			klíč.SetValue("RSS ctecka", "\"" + Assembly.GetExecutingAssembly().Location + "\" /autostart");
		}
		else
		{
			klíč.DeleteValue("RSS ctecka", throwOnMissingValue: false);
		}
	}

	/// <summary>
	/// A static factory: it reads the file on each call and returns a new instance, never altering
	/// an existing one.
	/// </summary>
	public static Nastavení Načti()
	{
		Nastavení nastavení = new Nastavení();
		string sekce = "StartAplikace";
		// Flags that default to true use != FalseString, so a missing key, an empty value or any
		// text other than exactly False reads as true; for example, lowercase false still gives
		// true. Flags that default to false use == TrueString, so only exactly True turns them on.
		nastavení.Start_AktualizaceKanálů = Přečti(sekce, "AktualizaceKanálů") != bool.FalseString;
		// Autostart comes from whether the registry value exists, not from the file.
		nastavení.Start_AutoStart = nastavení.klíč.GetValue("RSS ctecka") != null;
		nastavení.Start_KontrolaAktualizací = Přečti(sekce, "KontrolaAktualizací") != bool.FalseString;
		nastavení.Start_MiniAutoStart = Přečti(sekce, "MiniAutoStart") != bool.FalseString;
		nastavení.Start_MiniNormalStart = Přečti(sekce, "MiniNormalStart") == bool.TrueString;
		sekce = "Okno";
		nastavení.Okno_MiniKlikKřížek = Přečti(sekce, "MiniKlikKřížek") != bool.FalseString;
		nastavení.Okno_MiniKlikMini = Přečti(sekce, "MiniKlikMini") == bool.TrueString;
		nastavení.Okno_UkládáníRozložení = Přečti(sekce, "UkládáníRozložení") == bool.TrueString;
		nastavení.Okno_UkládáníRozměrů = Přečti(sekce, "UkládáníRozměrů") == bool.TrueString;
		sekce = "Rozměry";
		nastavení.Rozměry_OknoMaximalizováno = Přečti(sekce, "OknoMaximalizováno") == bool.TrueString;
		// A failed parse keeps the constructor value; this happens for an empty value, for text,
		// or for 40000, which exceeds the short range.
		if (short.TryParse(Přečti(sekce, "ŠířkaOkna"), out var číslo))
		{
			nastavení.Rozměry_ŠířkaOkna = číslo;
		}
		if (short.TryParse(Přečti(sekce, "VýškaOkna"), out číslo))
		{
			nastavení.Rozměry_VýškaOkna = číslo;
		}
		sekce = "Rozložení";
		if (short.TryParse(Přečti(sekce, "ŘádekPoložka"), out číslo))
		{
			nastavení.Rozložení_ŘádekPoložka = číslo;
		}
		if (short.TryParse(Přečti(sekce, "ŘádekPoložky"), out číslo))
		{
			nastavení.Rozložení_ŘádekPoložky = číslo;
		}
		if (short.TryParse(Přečti(sekce, "SloupecKanály"), out číslo))
		{
			nastavení.Rozložení_SloupecKanály = číslo;
		}
		if (short.TryParse(Přečti(sekce, "SloupecPoložky"), out číslo))
		{
			nastavení.Rozložení_SloupecPoložky = číslo;
		}
		sekce = "Kanály";
		nastavení.Kanály_AutoAktualizace = Přečti(sekce, "AutoAktualizace") != bool.FalseString;
		// The byte range applies, so 300 or -1 fails to parse and the default stays.
		if (byte.TryParse(Přečti(sekce, "IntervalHod"), out var bajt))
		{
			nastavení.Kanály_IntervalHod = bajt;
		}
		if (byte.TryParse(Přečti(sekce, "IntervalMin"), out bajt))
		{
			nastavení.Kanály_IntervalMin = bajt;
		}
		if (byte.TryParse(Přečti(sekce, "Timeout"), out bajt))
		{
			nastavení.Kanály_Timeout = bajt;
		}
		if (TimeSpan.TryParse(Přečti(sekce, "ČasStaréPoložky"), out var čas))
		{
			nastavení.Kanály_ČasStaréPoložky = čas;
		}
		// Values above 99 days are capped, so 120.00:00:00 becomes 99.00:00:00.
		if (nastavení.Kanály_ČasStaréPoložky > new TimeSpan(99, 0, 0, 0))
		{
			nastavení.Kanály_ČasStaréPoložky = new TimeSpan(99, 0, 0, 0);
		}
		// Positive values under 5 hours are raised to 5 hours, so 00:30:00 becomes 05:00:00; zero
		// and negative values skip this step.
		if (nastavení.Kanály_ČasStaréPoložky < new TimeSpan(5, 0, 0) && nastavení.Kanály_ČasStaréPoložky > TimeSpan.Zero)
		{
			nastavení.Kanály_ČasStaréPoložky = new TimeSpan(5, 0, 0);
		}
		// Runs after the clamps and keeps only whole days and hours, so 2.03:45:10 becomes
		// 2.03:00:00.
		nastavení.Kanály_ČasStaréPoložky = new TimeSpan(nastavení.Kanály_ČasStaréPoložky.Days, nastavení.Kanály_ČasStaréPoložky.Hours, 0, 0);
		sekce = "Menu";
		nastavení.Menu_SkrytéPoložky = Přečti(sekce, "SkrytéPoložky") == bool.TrueString;
		sekce = "Vyhledávání";
		nastavení.Vyhledávání_VelikostPísmen = Přečti(sekce, "VelikostPísmen") != bool.FalseString;
		nastavení.Vyhledávání_RegulárníVýrazy = Přečti(sekce, "RegulárníVýrazy") == bool.TrueString;
		nastavení.Vyhledávání_ZobrazenéPoložky = Přečti(sekce, "ZobrazenéPoložky") != bool.FalseString;
		nastavení.Vyhledávání_VšechnyPoložky = Přečti(sekce, "VšechnyPoložky") == bool.TrueString;
		nastavení.Vyhledávání_Autor = Přečti(sekce, "Autor") != bool.FalseString;
		nastavení.Vyhledávání_Popis = Přečti(sekce, "Popis") != bool.FalseString;
		nastavení.Vyhledávání_Titulek = Přečti(sekce, "Titulek") != bool.FalseString;
		// Exactly one search scope must be on. If both or neither are set, ZobrazenéPoložky
		// becomes true and VšechnyPoložky false.
		if ((nastavení.Vyhledávání_ZobrazenéPoložky && nastavení.Vyhledávání_VšechnyPoložky) || (!nastavení.Vyhledávání_ZobrazenéPoložky && !nastavení.Vyhledávání_VšechnyPoložky))
		{
			nastavení.Vyhledávání_ZobrazenéPoložky = true;
			nastavení.Vyhledávání_VšechnyPoložky = false;
		}
		// At least one searched field must be on; if none is, all three are enabled.
		if (!nastavení.Vyhledávání_Autor && !nastavení.Vyhledávání_Popis && !nastavení.Vyhledávání_Titulek)
		{
			nastavení.Vyhledávání_Autor = true;
			nastavení.Vyhledávání_Popis = true;
			nastavení.Vyhledávání_Titulek = true;
		}
		sekce = "Synchronizace";
		nastavení.Synchronizace_Synchronizovat = Přečti(sekce, "Synchronizovat") == bool.TrueString;
		// Replaces the constructor's sync object and gives it a fresh credential with an empty
		// domain.
		nastavení.Synchronizace_Nastavení = new NastaveníSynchronizace();
		nastavení.Synchronizace_Nastavení.Server = Přečti(sekce, "Server");
		nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje = new NetworkCredential();
		nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.Domain = "";
		nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.UserName = Přečti(sekce, "Jméno");
		// An empty value leaves the password unset. Decryption errors, such as text that is not
		// Base64, are shown in a warning, and loading goes on.
		string heslo = Přečti(sekce, "Heslo");
		try
		{
			if (!string.IsNullOrWhiteSpace(heslo))
			{
				nastavení.Synchronizace_Nastavení.PřihlašovacíÚdaje.Password = StatickéMetody.Rozšifruj(heslo);
			}
		}
		catch (Exception ex)
		{
			StatickéMetody.ZpracováníVýjimky("Chyba při načítání hesla k FTP:\n" + ex.Message);
		}
		nastavení.Synchronizace_Nastavení.Složka = Přečti(sekce, "Složka");
		nastavení.Synchronizace_Nastavení.PasivníRežim = Přečti(sekce, "PasivníRežim") == bool.TrueString;
		return nastavení;
	}

	/// <summary>
	/// Creates the data folder on every write if it is missing. The path is plain concatenation, so
	/// SložkaSDaty must end with a directory separator.
	/// </summary>
	private void Zapiš(string sekce, string klíč, string hodnota)
	{
		if (!Directory.Exists(HlavníOkno.SložkaSDaty))
		{
			Directory.CreateDirectory(HlavníOkno.SložkaSDaty);
		}
		WritePrivateProfileString(sekce, klíč, hodnota, HlavníOkno.SložkaSDaty + JménoSouboru);
	}

	/// <summary>
	/// The 255-space string is the buffer the API fills. Trimming nulls and spaces then leaves just
	/// the value, and a missing key gives an empty string either way. Values longer than 254
	/// characters come back cut short.
	/// </summary>
	private static string Přečti(string sekce, string klíč)
	{
		string hodnota = new string(' ', 255);
		GetPrivateProfileString(sekce, klíč, "", hodnota, 255, HlavníOkno.SložkaSDaty + JménoSouboru);
		return hodnota.Trim('\0', ' ');
	}

	object ICloneable.Clone()
	{
		return Clone();
	}

	/// <summary>
	/// MemberwiseClone shares the registry key handle with the original. The sync settings are
	/// cloned so that the copy's credentials can change independently.
	/// </summary>
	public Nastavení Clone()
	{
		Nastavení nastavení = (Nastavení)MemberwiseClone();
		nastavení.Synchronizace_Nastavení = nastavení.Synchronizace_Nastavení.Clone();
		return nastavení;
	}
}
