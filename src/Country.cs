/// <summary>A country of the mobile payment: its name, mobile country code, short name and area code.</summary>
public class Country
{
    public string name;
    public string mcc;
    public string shortName;
    public string areaCode;

    public Country(string name, string mcc, string shortName, string areaCode)
    {
        this.name = name;
        this.mcc = mcc;
        this.shortName = shortName;
        this.areaCode = areaCode;
    }
}
