CREATE TABLE LicenseType (LicenseTypeKey INTEGER PRIMARY KEY, LicenseType TEXT NOT NULL UNIQUE);
CREATE TABLE InspectionType (InspectionTypeKey INTEGER PRIMARY KEY, LicenseTypeKey INTEGER NOT NULL, Code TEXT NOT NULL);
CREATE TABLE ReviewType (ReviewTypeKey INTEGER PRIMARY KEY, LicenseTypeKey INTEGER NOT NULL, Code TEXT NOT NULL);
CREATE TABLE CodeViolationGroup (Code TEXT PRIMARY KEY, Description TEXT);
CREATE TABLE CodeViolation (Code TEXT PRIMARY KEY, CodeViolationGroupCode TEXT NOT NULL, StandardsGroup TEXT, CodeSection TEXT, Description TEXT, BookYear TEXT);
CREATE TABLE InspectionTypeCodeViolationGroup (InspectionTypeCodeViolationGroupKey INTEGER PRIMARY KEY, InspectionTypeKey INTEGER NOT NULL, CodeViolationGroupCode TEXT NOT NULL, EffectiveDate TEXT NOT NULL, ExpirationDate TEXT NOT NULL);
CREATE TABLE ReviewTypeCodeViolationGroup (ReviewTypeCodeViolationGroupKey INTEGER PRIMARY KEY, ReviewTypeKey INTEGER NOT NULL, CodeViolationGroupCode TEXT NOT NULL, EffectiveDate TEXT NOT NULL, ExpirationDate TEXT NOT NULL);
CREATE TABLE InspectionCodeViolation (InspectionCodeViolationKey INTEGER PRIMARY KEY, CodeViolationCode TEXT NOT NULL);
CREATE TABLE ReviewProblem (ReviewProblemKey INTEGER PRIMARY KEY, CodeViolationCode TEXT NOT NULL);
