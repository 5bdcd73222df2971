/*
 * A mutable struct that only carries values: text properties and five integer counts, all with
 * default get and set. Copies are independent, and an unset string is null.
 */
namespace RSS_čtečka.Třídy;

public struct InformaceOKanálu
{
	public string Název { get; set; }

	public string PůvodníNázev { get; set; }

	public string Adresa { get; set; }

	public string Jazyk { get; set; }

	public string Typ { get; set; }

	public string Kódování { get; set; }

	public int PočetPoložekCelkem { get; set; }

	public int PočetPoložekPřečteno { get; set; }

	public int PočetPoložekNepřečteno { get; set; }

	public int PočetPoložekHvězdička { get; set; }

	public int PočetPoložekSkryto { get; set; }

	public string Popisek { get; set; }

	public string JménoSouboru { get; set; }

	public string CestaKSouboru { get; set; }

	/// <summary>
	/// Held as text rather than a number, so whoever fills it does the formatting.
	/// </summary>
	public string ZabranéMísto { get; set; }
}
