/*
 * Samples CPU, memory, disk and network usage in background tasks and publishes each result to
 * bindable properties on the Avalonia UI thread. The constructor detects the OS, builds a
 * 100-point line chart, and then starts three endless loops: CPU once a second, memory then disk
 * once a second, and network paced only by how long its service call takes. Each CPU sample is
 * also passed to UpdateChart, which first overwrites the zero-filled slots and then scrolls by
 * dropping the oldest point. Errors inside the loops are logged and the loop carries on. Errors
 * during construction are logged and shown in an error dialog.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using Avalonia.Threading;
using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using VelraNo.Dialog;
using VelraNo.Models;
using VelraNo.Utils;
using System.Linq;

namespace VelraNo.ViewModels
{
    /// <summary>
    /// 设备监控视图模型
    /// 负责管理系统性能监控界面的数据和逻辑，包括CPU、内存、磁盘和网络监控
    /// </summary>
    public partial class EquipmentMonitorViewModel : ViewModelBase
    {
        private readonly object _lock = new object();
        private readonly DialogService _dialogService = new DialogService();

        /// <summary>
        /// These service instances are replaced in the constructor's try block before any loop
        /// starts, so the loops always use the second set.
        /// </summary>
        private CpuInfoService _cpuInfoService = new CpuInfoService();
        private MemoryInfoService _memoryInfoService = new MemoryInfoService();
        private HardDiskInfoService _hardDiskInfoService = new HardDiskInfoService();
        private NetworkInfoService _networkInfoService = new NetworkInfoService();

        [ObservableProperty]  // 标记为可观察属性，自动实现INotifyPropertyChanged
        private bool _isWindows; // 是否为Windows操作系统
        
        [ObservableProperty]
        private bool _isMac; // 是否为Mac操作系统
        
        [ObservableProperty]  // 标记为可观察属性，自动实现INotifyPropertyChanged
        private bool _isLinux; // 是否为Linux操作系统

        [ObservableProperty] // 标记为可观察属性，自动实现INotifyPropertyChanged
        private ObservableCollection<ISeries> _series; // 图表系列数据
        
        [ObservableProperty] // 标记为可观察属性，自动实现INotifyPropertyChanged
        private ObservableCollection<Axis> _xAxes; // X轴配置
        
        [ObservableProperty] // 标记为可观察属性，自动实现INotifyPropertyChanged
        private Axis[] _yAxes; // Y轴配置

        [ObservableProperty]
        private VelraNo.Models.CpuModel _cpuUsageInfo;

        [ObservableProperty]
        private VelraNo.Models.MemoryModel _memoryUsageInfo;

        [ObservableProperty]
        private VelraNo.Models.HardDiskModel _hardDiskInfo;

        [ObservableProperty]
        private VelraNo.Models.NetworkModel _networkInfo;

        [ObservableProperty]
        private ObservableCollection<string> _areaChartValues;

        [ObservableProperty]
        private ObservableCollection<string> _areaChartXLabels;

        /// <summary>
        /// Counts how many of the 100 pre-filled chart slots real samples have overwritten. Once it
        /// reaches 100, UpdateChart switches to scrolling. Only UpdateChart changes it, and always
        /// on the UI thread.
        /// </summary>
        private int AutoSkipStateCount;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EquipmentMonitorViewModel()
        {
            // The flags are set through their backing fields, so no change notifications are
            // raised during construction. At most one of the three can be true.
            _isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            _isMac = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            _isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

            _series = new ObservableCollection<ISeries>();
            _xAxes = new ObservableCollection<Axis>();
            // Holds an empty axis array until InitializeChart replaces it with the real Y axis.
            _yAxes = new Axis[] { };

            _cpuUsageInfo = new VelraNo.Models.CpuModel();
            _memoryUsageInfo = new VelraNo.Models.MemoryModel();
            _hardDiskInfo = new VelraNo.Models.HardDiskModel();
            _networkInfo = new VelraNo.Models.NetworkModel();

            _areaChartValues = new ObservableCollection<string>();
            _areaChartXLabels = new ObservableCollection<string>();

            // Chart setup and the start of every loop share this try block. A failure in either is
            // logged and reported to the user, and the loops that were already started keep
            // running.
            try
            {
                // 初始化图表系列 - LiveCharts 2配置
                DebugLog.Log("设备监控页面正常初始化", "EquipmentMonitorViewModel-Constructor", "EquipmentMonitorViewModel");
                _cpuInfoService = new CpuInfoService();
                _memoryInfoService = new MemoryInfoService();
                _hardDiskInfoService = new HardDiskInfoService();
                _networkInfoService = new NetworkInfoService();
                InitializeChart();
                StartOrUpdateMonitoring();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"设备监控服务-正常初始化报错: {ex.Message}", "EquipmentMonitorViewModel-Constructor", "EquipmentMonitorViewModel");
                // InvokeAsync is not awaited, so the constructor returns while the error dialog
                // waits in the UI thread's queue.
                Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    await _dialogService.ShowError($"设备监控服务-正常初始化报错: {ex.Message}", "", null);
                });
            }
        }

        /// <summary>
        /// 初始化图表
        /// </summary>
        private void InitializeChart()
        {
            // 初始化图表数据系列
            Series = new ObservableCollection<ISeries>
            {
                new LineSeries<double>
                {
                    // InitializeChart and UpdateChart both cast this collection back to
                    // ObservableCollection<double>. Giving it another type would make those casts
                    // throw InvalidCastException.
                    Values = new ObservableCollection<double>(),  // 空的数值集合，后续动态添加
                    Fill = new SolidColorPaint(new SKColor(89, 206, 63, 200)),  // 区域填充色为绿色
                    GeometryFill = new SolidColorPaint(SKColors.Green),  // 节点填充色
                    GeometryStroke = null, // 节点边框
                    Stroke = null, // 线条边框
                    GeometrySize = 0, // 线条端点大小
                    YToolTipLabelFormatter = (chartPoint) => $"{chartPoint.Model}%",
                }
            };

            // 配置X轴（水平坐标）
            XAxes = new ObservableCollection<Axis>
            {
                new Axis
                {
                    // This label collection is cast back to ObservableCollection<string> in the
                    // same two places, so its type must stay the same.
                    Labels = new ObservableCollection<string>(),  // 水平标签集合
                    LabelsRotation = 0,  // 标签旋转角度
                    SeparatorsPaint = new SolidColorPaint(SKColors.LightGray),  // 网格线颜色
                    ShowSeparatorLines = false,
                    IsVisible = false,  // 隐藏轴线
                    TicksPaint = new SolidColorPaint(SKColors.Transparent),  // 轴线刻度颜色
                    TextSize = 0,  // 文本大小
                }
            };

            // 配置Y轴（垂直坐标）
            YAxes = new[]
            {
                new Axis
                {
                    // With the limits fixed at 0 and 100, every sample is drawn on the same
                    // percentage scale and the axis does not rescale as the data changes.
                    Name = "使用率 (%)",
                    MinLimit = 0,  // 最小值
                    MaxLimit = 100,  // 最大值
                    SeparatorsPaint = new SolidColorPaint(SKColors.LightGray),  // 网格线颜色
                    ShowSeparatorLines = false,
                    IsVisible = false,  // 隐藏轴线
                    TicksPaint = new SolidColorPaint(SKColors.Transparent),  // 轴线刻度颜色
                    TextSize = 10,  // 文本大小
                }
            };

            // 初始化100个空数据点
            var values = (ObservableCollection<double>)Series.First().Values;
            var labels = (ObservableCollection<string>)XAxes.First().Labels;
            
            // Filling the chart with 100 zeros and the labels "0" to "99" gives it a full window
            // from the start. UpdateChart then overwrites these slots in index order.
            for (int i = 0; i < 100; i++)
            {
                values.Add(0);  // 添加0作为初始值
                labels.Add($"{i}"); // 添加初始标签
            }
        }

        /// <summary>
        /// 开始或更新系统监控统计数据
        /// 使用异步任务在后台持续收集系统资源使用情况
        /// </summary>
        private void StartOrUpdateMonitoring()
        {
            // Every call starts another set of loops that never end, which is why it is called
            // only once, from the constructor.
            StartCpuMonitoring();
            // The returned task is discarded, so each loop must catch its own exceptions or they
            // would go unseen.
            _ = Task.Run(async () => await RunSystemUsageLoop());
            _ = Task.Run(async () => await UpdateNetworkUsageInfo());
        }

        /// <summary>
        /// 在后台启动CPU监控
        /// </summary>
        private void StartCpuMonitoring()
        {
            _ = Task.Run(async () => await UpdateCpuUsageInfo());
        }

        /// <summary>
        /// 依次更新内存和磁盘统计数据
        /// </summary>
        /// <returns></returns>
        private async Task UpdateSystemUsageInfo()
        {
            // Disk is read only after memory has finished, so a slow memory read also delays the
            // disk read and the next pass of RunSystemUsageLoop.
            await Task.Run(async () => await UpdateMemoryUsageInfo());
            await Task.Run(async () => await UpdateHardDiskUsageInfo());
        }

        /// <summary>
        /// 使用无限循环每秒更新一次内存和磁盘统计数据
        /// </summary>
        /// <returns></returns>
        private async Task RunSystemUsageLoop()
        {
            while (true)  // 无限循环，持续更新数据
            {
                // The delay comes before the first read, so the first memory and disk values
                // appear about a second after construction. Each pass takes one second plus the
                // time both reads need.
                await Task.Delay(1000);

                try
                {
                    // UpdateMemoryUsageInfo and UpdateHardDiskUsageInfo catch their own errors.
                    // This catch only sees failures that escape them.
                    await UpdateSystemUsageInfo();
                }
                catch (Exception ex)
                {
                    DebugLog.Log("UpdateSystemUsageInfo获取系统的统计信息时发生异常 " + ex.Message, "EquipmentMonitorViewModel-UpdateNetworkUsageInfo", "EquipmentMonitorViewModel");
                }
            }
        }

        /// <summary>
        /// 使用无限循环异步更新CPU统计数据，这是实时监控的核心组件
        /// </summary>
        /// <returns></returns>
        private async Task UpdateCpuUsageInfo()
        {
            while (true)  // 无限循环，持续更新数据
            {
                await Task.Delay(1000);

                try
                {
                    // The delay and the read happen off the UI thread. Only the property
                    // assignment and the chart update below are sent to the dispatcher.
                    var cpuUsageInfo = await _cpuInfoService.GetCpuUsageAsync();

                    // 在UI线程上更新数据
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        CpuUsageInfo = cpuUsageInfo;
                        // Running this on the UI thread means the chart collections are only
                        // changed there. For example, a TotalPercentage of 37.46 is plotted as
                        // 37.5 with the label "14:05:09" taken from the sample's timestamp.
                        UpdateChart(Math.Round(CpuUsageInfo.TotalPercentage, 1), CpuUsageInfo.Timestamp.ToString("HH:mm:ss"));
                    }); 
                }
                catch (Exception ex)
                {
                    DebugLog.Log("UpdateCpuUsageInfo获取CPU的统计信息时发生异常 " + ex.Message, "EquipmentMonitorViewModel-UpdateCpuUsageInfo", "EquipmentMonitorViewModel");
                }
            }
        }

        /// <summary>
        /// 异步更新一次内存统计数据
        /// </summary>
        /// <returns></returns>
        private async Task UpdateMemoryUsageInfo()
        {
            try
            {
                var memoryUsageInfo = await _memoryInfoService.GetMemoryUsageAsync();

                // 在UI线程上更新数据
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    MemoryUsageInfo = memoryUsageInfo;
                });
            }
            catch (Exception ex)
            {
                DebugLog.Log("UpdateMemoryUsageInfo获取Memory的统计信息时发生异常 " + ex.Message, "EquipmentMonitorViewModel-UpdateMemoryUsageInfo", "EquipmentMonitorViewModel");
            }
        }

        /// <summary>
        /// 异步获取一次文件系统使用情况
        /// </summary>
        /// <returns></returns>
        private async Task UpdateHardDiskUsageInfo()
        {
            try
            {
                // The service returns one entry per disk, and their sizes are summed into a single
                // total. An empty result gives 0 for both TotalSize and UsedSize.
                var result = await _hardDiskInfoService.GetHardDiskModelAsync();
                var hardDiskInfo = new VelraNo.Models.HardDiskModel();
                hardDiskInfo.TotalSize = result.Sum(i => i.TotalSize);
                hardDiskInfo.UsedSize = result.Sum(i => i.UsedSize);

                // 在UI线程上更新数据
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // A newly built model replaces the previous one instead of the old instance
                    // being changed.
                    HardDiskInfo = hardDiskInfo;
                });
            }
            catch (Exception ex)
            {
                DebugLog.Log("UpdateHardDiskUsageInfo获取磁盘的统计信息时发生异常 " + ex.Message, "EquipmentMonitorViewModel-UpdateMemoryUsageInfo", "EquipmentMonitorViewModel");
            }
        }

        /// <summary>
        /// 使用无限循环异步获取网络使用情况
        /// </summary>
        /// <returns></returns>
        private async Task UpdateNetworkUsageInfo()
        {
            // There is no Task.Delay here, so how often this runs depends only on how long
            // GetNetworkUsageAsync takes to return.
            while (true)  // 无限循环，持续更新数据
            {
                try
                {
                    var networkInfo = await _networkInfoService.GetNetworkUsageAsync();

                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        NetworkInfo = networkInfo;
                    });
                }
                catch (Exception ex)
                {
                    DebugLog.Log("UpdateNetworkUsageInfo获取磁盘的统计信息时发生异常 " + ex.Message, "EquipmentMonitorViewModel-UpdateNetworkUsageInfo", "EquipmentMonitorViewModel");
                }
            }
        }

        /// <summary>
        /// 更新图表数据
        /// </summary>
        private void UpdateChart(double totalPercentage, string xLabels)
        {
            // A NaN sample is plotted as 0 so the line stays continuous.
            if (double.IsNaN(totalPercentage))
            {
                totalPercentage = 0;
            }

            var values = (ObservableCollection<double>)Series.First().Values;
            var labels = (ObservableCollection<string>)XAxes.First().Labels;

            // Fill phase: the third sample arrives with the count at 2, so it is written to index
            // 2 and the count becomes 3. Before the first sample, the zeros from InitializeChart
            // are still shown.
            if (AutoSkipStateCount < 100)
            {
                values[AutoSkipStateCount] = totalPercentage;
                labels[AutoSkipStateCount] = xLabels;
                AutoSkipStateCount = AutoSkipStateCount + 1;
                return;
            }

            // Scroll phase: removing index 0 and then appending keeps both collections at exactly
            // 100 items. The count stays at 100, so every later sample goes through this path.
            values.RemoveAt(0);
            labels.RemoveAt(0);

            // 添加新数据，保持滚动效果
            values.Add(totalPercentage);
            labels.Add(xLabels);
        }

    }
}
