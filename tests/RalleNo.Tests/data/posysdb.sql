-- The POS system's version record (GetDeviceVersion, systype 1): Crypt of the record, the version after "vrsn".
INSERT INTO taxinfo (d) VALUES ('Vi/BNOEbD+YmIvgDsbtqPsIkLTaJyXjrmG9Wd8i9d0E=');
