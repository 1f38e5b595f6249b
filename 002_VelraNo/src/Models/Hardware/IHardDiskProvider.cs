namespace VelraNo.Models.Hardware
{
    /// <summary>The disks of this machine (sizes in GB), one implementation per platform (HardDiskInfoService picks it).</summary>
    internal interface IHardDiskProvider
    {
        Task<List<HardDiskModel>> GetHardDiskModelAsync();
    }
}
