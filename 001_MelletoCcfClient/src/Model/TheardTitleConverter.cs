using System;

namespace Melleto.CcfClient.Model
{
    /// <summary>
    /// ThreadModel转换器
    /// </summary>
    public class TheardTitleConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// 值转换
        /// </summary>
        /// <param name="value">输入值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">绑定参数</param>
        /// <param name="culture">语言数据</param>
        /// <returns>转换后的值</returns>
        public object Convert(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only a ThreadModel is accepted; null or any other value throws.
            if (!(value is ThreadModel))
            {
                throw new NotSupportedException();
            }

            ThreadModel t = value as ThreadModel;

            // Shows the thread's Name unchanged.
            return t.Name;
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value">输入值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">绑定参数</param>
        /// <param name="culture">语言数据</param>
        /// <returns>转换后的值</returns>
        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
