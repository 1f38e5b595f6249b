namespace VelraNo.Models
{
    /// <summary>Memory figures of this machine in GB, one implementation per platform (MemoryInfoService picks it).</summary>
    internal interface IMemoryInfoProvider
    {
        Task<MemoryModel> GetMemoryInfoAsync();
    }
}
