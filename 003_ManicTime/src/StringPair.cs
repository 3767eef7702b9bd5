/// <summary>
/// Holds two strings, First and Second, in plain get/set properties with backing fields and no
/// checks; both start null.
/// </summary>
internal class StringPair
{
    private string first;
    private string second;

    public string First
    {
        get
        {
            return this.first;
        }
        set
        {
            this.first = value;
        }
    }

    public string Second
    {
        get
        {
            return this.second;
        }
        set
        {
            this.second = value;
        }
    }
}
