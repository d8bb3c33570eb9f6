/// <summary>
/// Plain data holders: Operator stores an operator's name, MCC, MNC, country, area code and short
/// country form as strings set by its constructor; tpayOperator holds similar string fields that
/// are assigned directly.
/// </summary>
public class Operator
{
    public string OperatorName;
    public string MCC;
    public string MNC;
    public string Country;
    public string areaCode;
    public string countryShort;

    public Operator(string OperatorName, string MCC, string MNC, string Country, string areaCode, string countryShort)
    {
        this.OperatorName = OperatorName;
        this.MCC = MCC;
        this.MNC = MNC;
        this.Country = Country;
        this.areaCode = areaCode;
        this.countryShort = countryShort;
    }
}

internal class tpayOperator
{
    public string countryCode;
    public string countryName;
    public string currencyCode;
    public string operatorCode;
    public string operatorName;
}
