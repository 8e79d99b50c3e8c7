-- Seed rows of the HRMS library: the "Global" process package that a process without a package
-- goes to, and one user and one user group for participants named in imported process XML.
INSERT INTO Wf_ProcessPackages (Id, Name, Description, CreationTime)
    VALUES ('00000000-0000-0000-0000-000000000001', 'Global', 'Processes without a package', now());
INSERT INTO HRMS_Users (Id, Account) VALUES ('00000000-0000-0000-0000-0000000000a1', 'admin');
INSERT INTO HRMS_UserGroups (Id, Name) VALUES ('00000000-0000-0000-0000-0000000000b1', 'HR');
