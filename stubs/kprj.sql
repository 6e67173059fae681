-- Stand-in for the invoicing software's database (kprj.db, skpkprj.db or ukeykprj.db in DataBase/),
-- which that host program writes and veltelix only reads: one row an invoice in fpkj, its item lines
-- in fpkjmx and its list lines in fpkjqd. Dates are text, "yyyy-MM-dd HH:mm:ss"; zfbz '1' marks a
-- cancelled invoice, with its cancel date in zfrq.
CREATE TABLE fpkj (
    fpzldm TEXT, fpdm TEXT NOT NULL, fphm TEXT NOT NULL, kpjh TEXT, skpbh TEXT, skm TEXT, kprq TEXT,
    hjje TEXT, sl TEXT, se TEXT, jshj TEXT, fpzt TEXT, kpr TEXT, zyspmc TEXT,
    gf_nsrmc TEXT, gf_nsrsbh TEXT, gf_dzdh TEXT, gf_yhzh TEXT, xf_nsrmc TEXT, xf_nsrsbh TEXT, xf_dzdh TEXT, xf_yhzh TEXT,
    xsbm TEXT, ydxs_bz TEXT, jmbbh TEXT, spsm TEXT, jzpzhm TEXT, bz TEXT, fhr TEXT, skr TEXT, qdbz TEXT,
    xsdjbh TEXT, gfbh TEXT, bmbh TEXT, spbh TEXT, jym TEXT, xzbz TEXT,
    pzlb TEXT, pzhm TEXT, pzywh TEXT, pzzt TEXT, pzrq TEXT, yfpdm TEXT, yfphm TEXT, tzdbh TEXT, ssyf TEXT,
    zfr TEXT, zfrq TEXT, csbz TEXT, csrq TEXT, bsq TEXT, bsbz TEXT,
    dybz TEXT, djbz TEXT, wkbz TEXT, xfbz TEXT, dyqz TEXT, ncpbz TEXT, bbh TEXT, slbz TEXT, spsm_bm TEXT, zfbz TEXT,
    PRIMARY KEY (fpdm, fphm)
);
CREATE TABLE fpkjmx (
    fpzldm TEXT, fpdm TEXT, fphm TEXT, fpmxxh INTEGER, fphxz TEXT, je TEXT, sl TEXT, se TEXT, spmc TEXT, spsm TEXT,
    ggxh TEXT, jldw TEXT, spsl TEXT, spdj TEXT, hsbz TEXT, spbm TEXT, xsdjbh TEXT, djmxxh TEXT, hsdj TEXT, hsje TEXT,
    scbm TEXT, mslx TEXT, yhzcbz TEXT, yhzc TEXT, qdbz TEXT
);
CREATE TABLE fpkjqd (
    fpzldm TEXT, fpdm TEXT, fphm TEXT, fpmxxh INTEGER, fphxz TEXT, je TEXT, sl TEXT, se TEXT, spmc TEXT, spsm TEXT,
    ggxh TEXT, jldw TEXT, spsl TEXT, spdj TEXT, hsbz TEXT, spbm TEXT, xsdjbh TEXT, djmxxh TEXT, hsdj TEXT, hsje TEXT,
    scbm TEXT, mslx TEXT, yhzcbz TEXT, yhzc TEXT, qdbz TEXT
);
