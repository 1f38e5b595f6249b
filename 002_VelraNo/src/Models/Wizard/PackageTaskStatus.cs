namespace VelraNo.Models.Wizard
{
    /// <summary>
    /// State of one package's download and installation in the wizard
    /// </summary>
    public enum PackageTaskStatus
    {
        Pending,
        Downloading,
        Installing,
        Completed,
        Failed
    }
}
