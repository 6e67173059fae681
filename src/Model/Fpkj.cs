/*
 * Holds one invoice row as read from the fpkj table, every column kept as a string field so
 * CollectDataMethods can fill it by column name. The two line lists start empty rather than null,
 * and CollectDataMethods replaces them with the lines it reads from fpkjmx and fpkjqd.
 */
using System.Collections.Generic;

namespace veltelix.Model
{
    /// <summary>
    /// 发票开具:字段名与开票数据库的列名相同
    /// </summary>
    public class Fpkj
    {
        public string fpzldm, fpdm, fphm, kpjh, skpbh, skm, kprq, hjje, sl, se, jshj, fpzt, kpr, zyspmc;
        public string gf_nsrmc, gf_nsrsbh, gf_dzdh, gf_yhzh, xf_nsrmc, xf_nsrsbh, xf_dzdh, xf_yhzh;
        public string xsbm, ydxs_bz, jmbbh, spsm, jzpzhm, bz, fhr, skr, qdbz, xsdjbh, gfbh, bmbh, spbh, jym, xzbz;
        public string pzlb, pzhm, pzywh, pzzt, pzrq, yfpdm, yfphm, tzdbh, ssyf, zfr, zfrq, csbz, csrq, bsq, bsbz;
        public string dybz, djbz, wkbz, xfbz, dyqz, ncpbz, bbh, slbz, spsm_bm, zfbz;

        /// <summary>
        /// 发票明细
        /// </summary>
        public List<Fpkjmx> FpkjmxItems = new List<Fpkjmx>();
        /// <summary>
        /// 清单明细
        /// </summary>
        public List<Fpkjmx> FpkjqdItems = new List<Fpkjmx>();
    }
}
