/*
 * Holds the server, credentials, folder and passive-mode flag used for synchronisation. Clone
 * copies the object and builds a new NetworkCredential from the user name and password, so editing
 * the copy's credentials leaves the original untouched.
 */
using System;
using System.Net;

namespace RSS_čtečka.Třídy;

public class NastaveníSynchronizace : ICloneable
{
	public string Server { get; set; }

	public NetworkCredential PřihlašovacíÚdaje { get; set; }

	public string Složka { get; set; }

	public bool PasivníRežim { get; set; }

	object ICloneable.Clone()
	{
		return Clone();
	}

	public NastaveníSynchronizace Clone()
	{
		NastaveníSynchronizace nastavení = (NastaveníSynchronizace)MemberwiseClone();
		nastavení.PřihlašovacíÚdaje = new NetworkCredential(PřihlašovacíÚdaje.UserName, PřihlašovacíÚdaje.Password);
		return nastavení;
	}
}
