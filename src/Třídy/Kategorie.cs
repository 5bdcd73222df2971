/*
 * An immutable pair of an address and a description. The one-argument constructor sets the address
 * to an empty string rather than null.
 */
namespace RSS_čtečka.Třídy;

public class Kategorie
{
	private string adresa;

	private string popis;

	public string Adresa => adresa;

	public string Popis => popis;

	public Kategorie(string popis)
	{
		this.popis = popis;
		adresa = string.Empty;
	}

	public Kategorie(string adresa, string popis)
	{
		this.adresa = adresa;
		this.popis = popis;
	}
}
