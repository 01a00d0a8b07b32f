-- Keys and certificates (KeyTests): company 02 without keys (CreatePrivateKey, SaveCert), company 03 with the key and
-- certificate of key-ec.pem / key-cert.pem stored by SaveCert (CryptZatca), the CSID request of a POS and the version log
-- of a device whose serial is empty (the unlicensed prinofen). The tests load this file again to start afresh.
DELETE FROM glcalend WHERE calcomp IN ('02', '03');
DELETE FROM CSID_TBL WHERE Folio = 'K1';
DELETE FROM taxlog WHERE s = '';
INSERT INTO glcalend (calcomp, yrcode, calname, taxcode) VALUES ('02', '2023', 'Key Test Co', '310042652800003');
INSERT INTO glcalend (calcomp, yrcode, calname, taxcode) VALUES ('02', '2024', 'Key Test Co', '310042652800003');
INSERT INTO glcalend (calcomp, yrcode, calname, taxcode, privatekey, zatcacert) VALUES ('03', '2024', 'Key Test Co', '310042652800003',
	'C0xfpMpbOTGiNzzmDCg1rR/Th702tmU3I+gell9Cd8/N9MjsqXOMvHUlXcjFirAt4Z4SdsHwHK/X991mUEgOt8NhlXodKZ3LrQvmCyhf77PkdSqe+Un9fT6ff96yTRq0UYCXD/5rwTNTLzHY9l3t40GYe5fe7ZKPQYsSnEO0Ht0Qa2vESgZObtL2XlIxRT3GeHY+6vM6mS3zIsdzH4awimYhFG1jkXQOchxuRYcZ0UY=',
	'YKqJcF0Ivi78BpjD0pDhGWWvXNM4Mbh9OT3FMvABU0zB5EF5hnCx00RykT7mUmVCHRLIOv15156ou6SXDFYyAorqt0bu4N1cKLD96iCJQ80cGYBFvzTwqIZy7An9k2Qp1gdJl66bnsjX6YGV+9rI8eodjhkNfQmQg6wL78ubIGeZ5jBluczx+fccwmxw0qQ6JdShD2UxRNKWHqXC6sAu+TQcXCCmyyyqIzDDSw9rzmLFmrhpx98Qsva+TjaVWQuzhlv504+IiuO2l/AVDNKKuGUyFW1OJ7/vrYbipCeQQO57Mg3bzGGbMTkunHxEuhnN76OcVYSZJipo1Ix3oeJ8MiXBzljKAa4H9d+6o/JClSxNV2kc7qG69oLUVhHyDhrtxYvtNVERkx4aUx/SaNNcUteyo1mK6ZfYUOZXPrvYA4SOzPcVvWHNOVU7V5AkAmrEQLjjYxV9KwjMa90kf8RP4S2X7ZVj62Qd5wfGX46zSrSvNTHkBmRiSVctgvo5fOOgBFqNrK1F6Gr2Y0fpE8rl4Hp4lLuG4HtBnuQy05PV9bguQswoE7yWwztbO7Fj9Pv2QH5vjeNoR8kl1nMWAd17vT7QBmP00ZTmcQO99LAlHrMY8AUw4ojys5HZzPAQm3att66iuaA0JibAWhshyMHJy9i9pLKNzJPhi1Dpl4wLjwmKv85MAYZpXd4x50jXvZYchu1kOIg1fe0y6ZSH3vODZ/jVpXtkP+i00yNrDXU0QpOBNCasUBd5193QGdXildmdd/K4lCJOqzivsjrh522dMijSGuZ/XwPvIvOI16SubN0=');
INSERT INTO CSID_TBL (Folio, DeviceSN, emailAddress, OU, O, CN, SN, UID, title, registeredAddress, businessCategory)
	VALUES ('K1', 'DEV-02', 'pos@keytest.sa', 'Riyadh Branch', 'Key Test Co', 'POS-02', '1-RalleNo|2-POS|3-DEV-02', '310042652800003', '1100', 'Riyadh', 'Retail');
INSERT INTO taxlog (s, d) VALUES ('', 'RCSE3JFoLVNeZvFYdqFIMQ==');
