-- Database posysdb: the POS system database; GetDeviceVersion (systype 1) reads the version record from taxinfo.
CREATE TABLE taxinfo (
	d nvarchar(max)
);
