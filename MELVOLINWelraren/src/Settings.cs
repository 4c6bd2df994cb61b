using System;
using System.Windows.Media;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// 保存设置数据
    /// </summary>
    [Serializable()]
    public class Settings
    {
        /// <summary>
        /// 状态栏数据项
        /// </summary>
        public enum StatusBarValue
        {
            /// <summary>
            /// 隐藏
            /// </summary>
            Hide = 0,
            /// <summary>
            /// 空气品质
            /// </summary>
            AQI,
            /// <summary>
            /// PM2.5最小值
            /// </summary>
            PM2_5Min,
            /// <summary>
            /// PM2.5最大值
            /// </summary>
            PM2_5Max,
            /// <summary>
            /// PM2.5平均值
            /// </summary>
            PM2_5Avg,
            /// <summary>
            /// PM10最小值
            /// </summary>
            PM10Min,
            /// <summary>
            /// PM10最大值
            /// </summary>
            PM10Max,
            /// <summary>
            /// PM10平均值
            /// </summary>
            PM10Avg,
            /// <summary>
            /// 温度最小值
            /// </summary>
            TemperatureMin,
            /// <summary>
            /// 温度最大值
            /// </summary>
            TemperatureMax,
            /// <summary>
            /// 温度值
            /// </summary>
            TemperatureValue,
            /// <summary>
            /// 湿度最小值
            /// </summary>
            HumidityMin,
            /// <summary>
            /// 湿度最大值
            /// </summary>
            HumidityMax,
            /// <summary>
            /// 湿度值
            /// </summary>
            HumidityValue,
        }
        /// <summary>
        /// 通知缓存上限
        /// </summary>
        public enum NoticeCache
        {
            /// <summary>
            /// 10分钟
            /// </summary>
            Min10 = 0,
            /// <summary>
            /// 30分钟
            /// </summary>
            Min30,
            /// <summary>
            /// 1小时
            /// </summary>
            Hour1,
            /// <summary>
            /// 2小时
            /// </summary>
            Hour2,
            /// <summary>
            /// 4小时
            /// </summary>
            Hour4,
            /// <summary>
            /// 8小时
            /// </summary>
            Hour8,
            /// <summary>
            /// 16小时
            /// </summary>
            Hour16,
        }
        /// <summary>
        /// 托盘显示模式
        /// </summary>
        public enum TrayStatusMode 
        {
            /// <summary>
            /// PM2.5 模式
            /// </summary>
            PM2_5 = 0,
            /// <summary>
            /// 空气质量（AQI）模式
            /// </summary>
            AQI,
            /// <summary>
            /// 气体MG / M3 模式
            /// </summary>
            GasMgM3,
            /// <summary>
            /// 气体P / B 模式
            /// </summary>
            GasPerBillion,
            /// <summary>
            /// 粉尘模式
            /// </summary>
            Dust,
            /// <summary>
            /// 温度模式
            /// </summary>
            Temperature,
            /// <summary>
            /// 湿度模式
            /// </summary>
            Humidity
        }
        /// <summary>
        /// 语言
        /// </summary>
        public enum LanguageType
        {
            /// <summary>
            /// 英语
            /// </summary>
            En = 0,
            /// <summary>
            /// 中文
            /// </summary>
            Zh = 1
        }
        /// <summary>
        /// 图表上月均线样式
        /// </summary>
        public enum MonthLine
        {
            /// <summary>
            /// 最值区域
            /// </summary>
            MinMax = 0,
            /// <summary>
            /// 线形
            /// </summary>
            Line,
            /// <summary>
            /// 隐藏月均
            /// </summary>
            Hide
        }
        /// <summary>
        /// 数据单位
        /// </summary>
        public enum Unit
        {
            /// <summary>
            /// 气体单位MG/M3
            /// </summary>
            MG_M3,
            /// <summary>
            /// 气体单位PPM/PPB
            /// </summary>
            PPM_PPB
        }
        /// <summary>
        /// 默认设置
        /// </summary>
        public static Settings Default { get; private set; }

        /// <summary>
        /// Because this static constructor is explicit, it runs exactly once, at the first access
        /// to Default or any other static member, and the runtime makes that single run
        /// thread-safe. Default is one shared instance of a reference type. Any code that writes
        /// its properties changes the defaults seen by every later reader, so user values belong in
        /// a separate Settings object.
        /// </summary>
        static Settings()
        {
            // Properties left out here keep their language defaults. The colour properties hold
            // default(Color), StatusBarItemsTitle and StatusBarItemsValue stay null,
            // StatusBarToolTip and StatusBarStatusText start as Hide because Hide is 0, and
            // IsDrawUpDown is false. Code reading Default must allow for the null arrays. Enum
            // members without explicit values are numbered in declaration order, so
            // NoticeCache.Hour2 is 3 and MonthLine.Line is 1. Inserting members ahead of them
            // changes what a serialized number maps to. TrayStatus and DataUnit are set to their 0
            // members, the same values they would take if left out. PrefixOfMessageTitle has an
            // internal setter, so outside this assembly the value set here can only be read.
            Default = new Settings
            {
                IsStartOnBoot = false,
                IsHideOnStartup = false,
                DevicePort = string.Empty,
                WebAPIKey = string.Empty,
                StatusBarMouserThroughColor = Colors.AliceBlue,
                IsSendNoticeForWeb = true,
                NoticeCacheLimit = NoticeCache.Hour2,
                MonthLineType = MonthLine.Line,
                IsDrawIAQI = false,
                IsDrawPM2_5 = true,
                IsDrawPM10 = false,
                IsDrawTemperature = false,
                IsDrawHumidity = false,
                IsDrawCH2O = false,
                IsDrawO3 = false,
                IsDrawNO2 = false,
                IsDrawSO2 = false,
                IsDrawCO = false,
                TrayStatus = TrayStatusMode.PM2_5,
                DataUnit = Unit.MG_M3,
                Is24Hour = true,
                Language = LanguageType.Zh,
                IsAMAPIEnabled = true,
                IsWeatherEnabled = false,
                UseFallbackToPredefinedValues = false,
                PrefixOfMessageTitle = "[Welraren]",

            };
        }
        /// <summary>
        /// 是否开机启动
        /// </summary>
        public bool IsStartOnBoot { get; set; }
        /// <summary>
        /// 是否启动时隐藏主窗口
        /// </summary>
        public bool IsHideOnStartup { get; set; }
        /// <summary>
        /// 串口
        /// </summary>
        public string DevicePort { get; set; }
        /// <summary>
        /// Api key
        /// </summary>
        public string WebAPIKey { get; set; }
        /// <summary>
        /// 状态栏设备名称文字颜色
        /// </summary>
        public Color StatusBarDeviceNameForeground { get; set; }
        /// <summary>
        /// 状态栏工具提示数据
        /// </summary>
        public StatusBarValue StatusBarToolTip { get; set; }
        /// <summary>
        /// 状态栏状态文字
        /// </summary>
        public StatusBarValue StatusBarStatusText { get; set; }
        /// <summary>
        /// 状态栏标题项
        /// </summary>
        public StatusBarValue[] StatusBarItemsTitle { get; set; }
        /// <summary>
        /// 状态栏数据项
        /// </summary>
        public StatusBarValue[] StatusBarItemsValue { get; set; }
        /// <summary>
        /// 状态栏项值颜色
        /// </summary>
        public Color StatusBarItemsValueForeground { get; set; }
        /// <summary>
        /// 状态栏鼠标穿透颜色
        /// </summary>
        public Color StatusBarMouserThroughColor { get; set; }
        /// <summary>
        /// 是否发送通知到Welraren Web
        /// </summary>
        public bool IsSendNoticeForWeb { get; set; }
        /// <summary>
        /// 通知缓存上限（单位：小时）
        /// </summary>
        public NoticeCache NoticeCacheLimit { get; set; }
        /// <summary>
        /// 是否绘制IAQI
        /// </summary>
        public bool IsDrawIAQI { get; set; }
        /// <summary>
        /// 是否绘制PM2.5
        /// </summary>
        public bool IsDrawPM2_5 { get; set; }
        /// <summary>
        /// 是否绘制PM10
        /// </summary>
        public bool IsDrawPM10 { get; set; }
        /// <summary>
        /// 是否绘制温度
        /// </summary>
        public bool IsDrawTemperature { get; set; }
        /// <summary>
        /// 是否绘制湿度
        /// </summary>
        public bool IsDrawHumidity { get; set; }
        /// <summary>
        /// 是否绘制气体CH2O
        /// </summary>
        public bool IsDrawCH2O { get; set; }
        /// <summary>
        /// 是否绘制气体O3
        /// </summary>
        public bool IsDrawO3 { get; set; }
        /// <summary>
        /// 是否绘制气体NO2
        /// </summary>
        public bool IsDrawNO2 { get; set; }
        /// <summary>
        /// 是否绘制气体SO2
        /// </summary>
        public bool IsDrawSO2 { get; set; }
        /// <summary>
        /// 是否绘制气体CO
        /// </summary>
        public bool IsDrawCO { get; set; }
        /// <summary>
        /// 是否绘制测量上下限
        /// </summary>
        public bool IsDrawUpDown { get; set; }
        /// <summary>
        /// 月均最小值颜色
        /// </summary>
        public Color BigNumAvgMinForeground { get; set; }
        /// <summary>
        /// 月均界线颜色
        /// </summary>
        public Color BigNumAvgLineForeground { get; set; }
        /// <summary>
        /// 月均最大值颜色
        /// </summary>
        public Color BigNumAvgMaxForeground { get; set; }
        /// <summary>
        /// 数据最小值颜色
        /// </summary>
        public Color DataMinForeground { get; set; }
        /// <summary>
        /// 数据界线颜色
        /// </summary>
        public Color DataLineForeground { get; set; }
        /// <summary>
        /// 数据最大值颜色
        /// </summary>
        public Color DataMaxForeground { get; set; }
        /// <summary>
        /// 托盘显示模式
        /// </summary>
        public TrayStatusMode TrayStatus { get; set; }
        /// <summary>
        /// 数据单位
        /// </summary>
        public Unit DataUnit { get; set; }
        /// <summary>
        /// 月均界线样式类别
        /// </summary>
        public MonthLine MonthLineType { get; set; }
        /// <summary>
        /// 是否24小时显示
        /// </summary>
        public bool Is24Hour { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public LanguageType Language { get; set; }
        /// <summary>
        /// 是否开放天气预报接口
        /// </summary>
        public bool IsWeatherEnabled { get; set; }
        /// <summary>
        /// 是否启用高德API HTTP服务
        /// </summary>
        public bool IsAMAPIEnabled { get; set; }
        /// <summary>
        /// 状态消息标题前缀
        /// </summary>
        public string PrefixOfMessageTitle { get; internal set; }
        /// <summary>
        /// 是否禁用天气预报中的预定义值回退机制
        /// false表示不进行预设值回退，若因其他因素导致查询失败则会在界面中展示空值
        /// true表示回退到预设值，天气预报中的温度值将使用设置中的温度值数据，湿度值将使用设置中的湿度值数据
        /// 默认为false
        /// </summary>
        public bool UseFallbackToPredefinedValues { get; set; }
    }
}
