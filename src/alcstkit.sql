-- ALCSTKIT データベース（alcstkit.db）のスキーマ
CREATE TABLE mUsr (
	No TEXT, Nm TEXT, Yomi TEXT, Bmn TEXT, Attr1 TEXT, Attr2 TEXT, Attr3 TEXT, Rmks TEXT,
	Id TEXT PRIMARY KEY, DelFlg TEXT DEFAULT '0', ImgNm TEXT, OfficeCd TEXT DEFAULT '0',
	flgMode TEXT DEFAULT '0', flgAuth TEXT DEFAULT '0'
);
CREATE TABLE dRslt (
	Id TEXT, DtTm TEXT, AlcVal TEXT, Lvl TEXT, Opt TEXT, flgInput TEXT DEFAULT '0',
	GpsDatLat TEXT, GpsDatLng TEXT, GpsDtTm TEXT, LandMk TEXT,
	PRIMARY KEY (Id, DtTm)
);
CREATE VIEW vRsltEx AS
	SELECT r.DtTm, u.No, u.Nm, r.AlcVal, r.Lvl, u.Yomi, u.Bmn, r.Opt, u.Attr1, u.Attr2, u.Attr3, u.Rmks,
		u.OfficeCd, r.flgInput, r.GpsDatLat, r.GpsDatLng, r.LandMk, '' AS Dat1, '' AS Dat2, '' AS Dat3
	FROM dRslt r LEFT JOIN mUsr u ON r.Id = u.Id;
CREATE VIEW vRslt AS SELECT * FROM vRsltEx;
