INSERT INTO LicenseType (LicenseTypeKey, LicenseType) VALUES (1, 'BUSINESS'), (2, 'CONTRACTOR');
INSERT INTO InspectionType (InspectionTypeKey, LicenseTypeKey, Code) VALUES (1, 1, 'INITIAL'), (2, 1, 'FINAL'), (3, 2, 'FINAL'), (4, 2, 'REINSPECT');
INSERT INTO ReviewType (ReviewTypeKey, LicenseTypeKey, Code) VALUES (1, 1, 'PLAN'), (2, 1, 'FIRE'), (3, 2, 'PLAN');
INSERT INTO InspectionCodeViolation (InspectionCodeViolationKey, CodeViolationCode) VALUES (1, 'FC-101');
INSERT INTO ReviewProblem (ReviewProblemKey, CodeViolationCode) VALUES (1, 'FC-102');
