namespace Utility.Other
{
    /// <summary>
    /// 配置类
    /// </summary>
    public enum ConfigType
    {
        /// <summary>
        /// 配置文件web.config
        /// </summary>
        WebConfig = 1,
        /// <summary>
        /// 配置文件exe.exe.config
        /// </summary>
        ExeConfig = 2
    }
}
