/*
 * One invoice line from fpkjmx or fpkjqd, kept as string fields filled by column name.
 */
namespace veltelix.Model
{
    /// <summary>
    /// 发票明细或清单明细:字段名与开票数据库的列名相同
    /// </summary>
    public class Fpkjmx
    {
        public string fpzldm, fpdm, fphm, fpmxxh, fphxz, je, sl, se, spmc, spsm, ggxh, jldw, spsl, spdj;
        public string hsbz, spbm, xsdjbh, djmxxh, hsdj, hsje, scbm, mslx, yhzcbz, yhzc, qdbz;
    }
}
