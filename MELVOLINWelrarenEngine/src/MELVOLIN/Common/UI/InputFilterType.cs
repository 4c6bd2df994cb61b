namespace MELVOLIN.Common.UI
{
    /// <summary>
    /// 允许输入的类型
    /// </summary>
    public enum InputFilterType : int
    {
        /// <summary>
        /// 无限制
        /// </summary>
        None = 0,
        /// <summary>
        /// 只允许 | 0-9 |
        /// </summary>
        Number = 1,
        /// <summary>
        /// 只允许 | 大小写字母 |
        /// </summary>
        Character = 2,
        /// <summary>
        /// 允许数字和字母 | 0-9 |大小写字母 |
        /// </summary>
        CharacterAndNumber = 3,
        /// <summary>
        /// Hex
        /// </summary>
        Hex = 4,
        /// <summary>
        /// Octal
        /// </summary>
        Octal = 5,
        /// <summary>
        /// Binary
        /// </summary>
        Binary = 6,
        /// <summary>
        /// Float
        /// </summary>
        Float = 7,
        /// <summary>
        /// 只能输入电子邮箱
        /// </summary>
        Email = 8,
        /// <summary>
        /// 只能输入小于100正数(含小数)
        /// </summary>
        Percentage = 9,
        /// <summary>
        /// 自定义字符 用空格隔开字符
        /// </summary>
        Custom = 10
    }
}
