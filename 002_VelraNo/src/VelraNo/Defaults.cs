namespace VelraNo;

public static class Defaults
{
    // State of a service row that is not running (the seed's and RefreshAllServiceStatusAsync's value).
    public const string kServiceStateNormal = "Stopped";
}
