/*
 * An immutable record of a named edit, holding an action value and an untyped data object, all
 * fixed by the constructor.
 */
namespace RSS_čtečka.Třídy;

public class Úprava
{
	private AkceÚpravy akce;

	private object data;

	private string název;

	public AkceÚpravy Akce => akce;

	public object Data => data;

	public string Název => název;

	public Úprava(string název, AkceÚpravy akce, object data)
	{
		this.akce = akce;
		this.data = data;
		this.název = název;
	}
}
