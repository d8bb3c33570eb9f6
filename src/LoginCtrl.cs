using System.Collections;

/// <summary>
/// The login2 view: a name and a password, logged in through Main.
/// </summary>
public class LoginCtrl : View
{
    public UIInput username;
    public UIInput password;

    public void login()
    {
        Hashtable credentials = new Hashtable();
        credentials.Add("username", username.value);
        credentials.Add("password", password.value);
        Main.Instance.login(credentials, true);
    }
}
