-- Status: 1 Draft, 2 Active, 3 Inactive, 4 Obsolete (DocumentStatusContract).
INSERT INTO DocumentRevision VALUES (1, 'QM-001', 'A', 'Quality Manual', 'manual policy', 4);
INSERT INTO DocumentRevision VALUES (2, 'QM-001', 'B', 'Quality Manual', 'manual policy', 2);
INSERT INTO DocumentRevision VALUES (3, 'PR-002', '1', 'Calibration Procedure', 'gauges & instruments', 2);
INSERT INTO DocumentRevision VALUES (4, 'CL-003', '0.1', 'Supplier Audit Checklist', 'audit suppliers', 1);

INSERT INTO RevisionAttachmentItem VALUES (1, 1, 1, 1, 'Quality Manual A.txt', 'txt', NULL, CAST('Quality manual, revision A.' AS BLOB));
-- Larger than the 1024-byte chunks that EmbeddedAttachmentHelper reads in.
INSERT INTO RevisionAttachmentItem VALUES (2, 2, 1, 1, 'Quality Manual B.txt', 'txt', NULL, CAST(replace(hex(zeroblob(100)), '00', 'Quality manual, revision B. ') AS BLOB));
-- Drive Q is mapped in web/DriveMappings.xml to this folder.
INSERT INTO RevisionAttachmentItem VALUES (3, 2, 0, 0, 'Manual appendix.txt', 'txt', 'q:\APPENDIX.TXT', NULL);
INSERT INTO RevisionAttachmentItem VALUES (4, 2, 0, 0, 'Old forms.doc', 'doc', 'Q:\OLD-FORMS.DOC', NULL);
INSERT INTO RevisionAttachmentItem VALUES (5, 3, 1, 0, NULL, NULL, 'http://intranet.example/procedures/calibration', NULL);
INSERT INTO RevisionAttachmentItem VALUES (6, 4, 1, 1, 'Checklist.pdf', 'pdf', NULL, CAST('%PDF-1.4 checklist' AS BLOB));

INSERT INTO Person VALUES ('alice', 'alice-pw', 'Alice Archer', 3);
INSERT INTO Person VALUES ('bob', 'bob-pw', 'Bob Baker', NULL);
INSERT INTO Person VALUES ('carol', 'carol-pw', 'Carol Clerk', NULL);
INSERT INTO PersonPermission VALUES ('carol', 42);
