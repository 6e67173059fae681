/*
 * One key/value row of the syspara table, where Key is the primary key.
 */
namespace veltelix.Model
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public class Syspara
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
