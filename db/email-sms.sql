-- E-mail templates with the documents they attach, and the master e-mail documents any template
-- can attach; SMS messages (composed, sent in batches, received), the SMS gateway account and the
-- phone numbers a message can go to. The gateway itself is not part of the database.
-- An id of '', '0' or NULL in a save adds a row, any other id updates that row. Masters have
-- STATUS (1 active, 0 inactive), listed as RDSTATUS (INT).

-- An e-mail template. MAIL_TO_MEMBER and MAIL_TO_CONTRACTOR are the page's yes/no choices as it
-- sends them ('1'/'0'): mail the company member at MEMBER_EMAIL_ID, mail the contractor.
CREATE TABLE MST_EMAIL_TEMPLATE (
    TEMPLATE_ID INT IDENTITY(1,1) PRIMARY KEY,
    DESCRIPTION NVARCHAR(200) NOT NULL,
    SUBJECT NVARCHAR(500) NULL,
    BODY NVARCHAR(MAX) NULL,
    MAIL_TO_MEMBER NVARCHAR(10) NULL,
    MEMBER_EMAIL_ID NVARCHAR(500) NULL,
    MAIL_TO_CONTRACTOR NVARCHAR(10) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- A master e-mail document: a file any template can attach. DOCUMENT_PATH is where the file is
-- kept (the path a mail attaches it from), FILE_NAME the file's name as uploaded.
CREATE TABLE MST_EMAIL_DOCUMENT (
    DOCUMENT_ID INT IDENTITY(1,1) PRIMARY KEY,
    DOCUMENT_NAME NVARCHAR(200) NOT NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    DOCUMENT_PATH NVARCHAR(500) NULL,
    FILE_NAME NVARCHAR(250) NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- The master documents each template attaches.
CREATE TABLE EMAIL_TEMPLATE_MASTER_DOCUMENT (
    TEMPLATE_ID INT NOT NULL,
    DOCUMENT_ID INT NOT NULL
)
GO

-- A document uploaded for one template alone (columns as MST_EMAIL_DOCUMENT).
CREATE TABLE EMAIL_TEMPLATE_DOCUMENT (
    DOCUMENT_ID INT IDENTITY(1,1) PRIMARY KEY,
    TEMPLATE_ID INT NOT NULL,
    DOCUMENT_NAME NVARCHAR(200) NOT NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    DOCUMENT_PATH NVARCHAR(500) NULL,
    FILE_NAME NVARCHAR(250) NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- @CallType:
-- 1 lists the templates whose description holds @TemplateDescription, of status @Status1 ('' or
--   NULL all, '1' active, '0' inactive), by description: TEMPLATE_ID, DESCRIPTION, SUBJECT,
--   RDSTATUS.
-- 2 saves template @EditId (@TemplateDescription, @Subject, @Body, @MailToMember, @MemberEMailId,
--   @MailToContractor; by user @UserId) and returns its id as TemplateID, or 0 when the description
--   is blank or another template has it. @MasterDocIds lists the ids of the master documents the
--   template attaches, separated by ',', in place of those it attached. @DocumentsName,
--   @Descriptions, @DocumentsPath and @FilesName list, item by item separated by '|', documents
--   uploaded for this template alone; they are added to those it has (an item without a name is
--   skipped).
-- 3 with @EditId returns template @EditId: DESCRIPTION, SUBJECT, BODY, MAIL_TO_MEMBER,
--   MEMBER_EMAIL_ID, MAIL_TO_CONTRACTOR, RDSTATUS and ALLDOC, the ids of the master documents it
--   attaches separated by ',' (as @MasterDocIds takes them); without @EditId lists the master
--   documents, as 4 does.
-- 4 without @EditId lists the master documents, by name: DOCUMENT_ID, DOCUMENT_NAME, DESCRIPTION,
--   DOCUMENT_PATH, FILE_NAME; with @EditId adds document @DocumentName (@Description, kept at
--   @DocumentPath) to template @EditId.
-- 5 lists the documents uploaded for template @EditId alone (columns as 4).
-- 6 lists every document template @EditId attaches: its master documents (IS_MASTER 1), then its
--   own (IS_MASTER 0).
-- 7 deletes document @EditId, one uploaded for a template alone, and returns SUCCESS 1, or 0 when
--   there is none.
-- 8 turns template @EditId active or inactive.
CREATE PROCEDURE teltatix_spEmailTemplates
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @TemplateDescription NVARCHAR(200) = NULL,
    @Status1 NVARCHAR(10) = NULL,
    @Subject NVARCHAR(500) = NULL,
    @Body NVARCHAR(MAX) = NULL,
    @MailToMember NVARCHAR(10) = NULL,
    @MemberEMailId NVARCHAR(500) = NULL,
    @MailToContractor NVARCHAR(10) = NULL,
    @MasterDocIds NVARCHAR(4000) = NULL,
    @DocumentsName NVARCHAR(4000) = NULL,
    @Descriptions NVARCHAR(4000) = NULL,
    @DocumentsPath NVARCHAR(4000) = NULL,
    @FilesName NVARCHAR(4000) = NULL,
    @DocumentName NVARCHAR(200) = NULL,
    @Description NVARCHAR(500) = NULL,
    @DocumentPath NVARCHAR(500) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @i INT, @Item NVARCHAR(200), @At INT, @AllDoc NVARCHAR(4000)
    SET @Id = CAST(ISNULL(NULLIF(LTRIM(RTRIM(@EditId)), ''), '0') AS INT)
    IF @CallType = '1'
        SELECT TEMPLATE_ID, DESCRIPTION, SUBJECT, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_EMAIL_TEMPLATE
        WHERE DESCRIPTION LIKE '%' + ISNULL(@TemplateDescription, '') + '%'
          AND (ISNULL(@Status1, '') = '' OR STATUS = @Status1)
        ORDER BY DESCRIPTION
    ELSE IF @CallType = '2'
    BEGIN
        SET @TemplateDescription = LTRIM(RTRIM(ISNULL(@TemplateDescription, '')))
        IF @TemplateDescription = ''
           OR EXISTS (SELECT 1 FROM MST_EMAIL_TEMPLATE WHERE DESCRIPTION = @TemplateDescription AND TEMPLATE_ID <> @Id)
        BEGIN
            SELECT 0 AS TemplateID
            RETURN
        END
        IF @Id = 0
        BEGIN
            INSERT INTO MST_EMAIL_TEMPLATE (DESCRIPTION, CREATION_USER) VALUES (@TemplateDescription, NULLIF(@UserId, ''))
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE MST_EMAIL_TEMPLATE SET DESCRIPTION = @TemplateDescription, SUBJECT = @Subject, BODY = @Body,
            MAIL_TO_MEMBER = @MailToMember, MEMBER_EMAIL_ID = @MemberEMailId, MAIL_TO_CONTRACTOR = @MailToContractor,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE TEMPLATE_ID = @Id
        IF @@ROWCOUNT = 0
        BEGIN
            SELECT 0 AS TemplateID
            RETURN
        END
        DELETE FROM EMAIL_TEMPLATE_MASTER_DOCUMENT WHERE TEMPLATE_ID = @Id
        SET @i = 1
        SET @Item = dbo.teltatix_fnListItem(@MasterDocIds, ',', 1)
        WHILE @Item IS NOT NULL
        BEGIN
            INSERT INTO EMAIL_TEMPLATE_MASTER_DOCUMENT (TEMPLATE_ID, DOCUMENT_ID)
            SELECT @Id, D.DOCUMENT_ID FROM MST_EMAIL_DOCUMENT D
            WHERE CAST(D.DOCUMENT_ID AS NVARCHAR(20)) = @Item
              AND NOT EXISTS (SELECT 1 FROM EMAIL_TEMPLATE_MASTER_DOCUMENT L WHERE L.TEMPLATE_ID = @Id AND L.DOCUMENT_ID = D.DOCUMENT_ID)
            SET @i = @i + 1
            SET @Item = dbo.teltatix_fnListItem(@MasterDocIds, ',', @i)
        END
        SET @i = 1
        SET @Item = dbo.teltatix_fnListItem(@DocumentsName, '|', 1)
        WHILE @Item IS NOT NULL
        BEGIN
            IF @Item <> ''
                INSERT INTO EMAIL_TEMPLATE_DOCUMENT (TEMPLATE_ID, DOCUMENT_NAME, DESCRIPTION, DOCUMENT_PATH, FILE_NAME)
                VALUES (@Id, @Item, dbo.teltatix_fnListItem(@Descriptions, '|', @i),
                        dbo.teltatix_fnListItem(@DocumentsPath, '|', @i), dbo.teltatix_fnListItem(@FilesName, '|', @i))
            SET @i = @i + 1
            SET @Item = dbo.teltatix_fnListItem(@DocumentsName, '|', @i)
        END
        SELECT @Id AS TemplateID
    END
    ELSE IF (@CallType = '3' OR @CallType = '4') AND @EditId IS NULL
        SELECT DOCUMENT_ID, DOCUMENT_NAME, DESCRIPTION, DOCUMENT_PATH, FILE_NAME
        FROM MST_EMAIL_DOCUMENT
        ORDER BY DOCUMENT_NAME
    ELSE IF @CallType = '3'
    BEGIN
        SELECT @At = MIN(DOCUMENT_ID) FROM EMAIL_TEMPLATE_MASTER_DOCUMENT WHERE TEMPLATE_ID = @Id
        WHILE @At IS NOT NULL
        BEGIN
            SET @AllDoc = ISNULL(@AllDoc + ',', '') + CAST(@At AS NVARCHAR(20))
            SELECT @At = MIN(DOCUMENT_ID) FROM EMAIL_TEMPLATE_MASTER_DOCUMENT WHERE TEMPLATE_ID = @Id AND DOCUMENT_ID > @At
        END
        SELECT DESCRIPTION, SUBJECT, BODY, MAIL_TO_MEMBER, MEMBER_EMAIL_ID, MAIL_TO_CONTRACTOR,
               CAST(STATUS AS INT) AS RDSTATUS, ISNULL(@AllDoc, '') AS ALLDOC
        FROM MST_EMAIL_TEMPLATE
        WHERE TEMPLATE_ID = @Id
    END
    ELSE IF @CallType = '4'
        INSERT INTO EMAIL_TEMPLATE_DOCUMENT (TEMPLATE_ID, DOCUMENT_NAME, DESCRIPTION, DOCUMENT_PATH)
        SELECT TEMPLATE_ID, @DocumentName, @Description, @DocumentPath FROM MST_EMAIL_TEMPLATE WHERE TEMPLATE_ID = @Id
    ELSE IF @CallType = '5'
        SELECT DOCUMENT_ID, DOCUMENT_NAME, DESCRIPTION, DOCUMENT_PATH, FILE_NAME
        FROM EMAIL_TEMPLATE_DOCUMENT
        WHERE TEMPLATE_ID = @Id
        ORDER BY DOCUMENT_ID
    ELSE IF @CallType = '6'
        SELECT D.DOCUMENT_ID, D.DOCUMENT_NAME, D.DESCRIPTION, D.DOCUMENT_PATH, D.FILE_NAME, 1 AS IS_MASTER
        FROM EMAIL_TEMPLATE_MASTER_DOCUMENT L INNER JOIN MST_EMAIL_DOCUMENT D ON D.DOCUMENT_ID = L.DOCUMENT_ID
        WHERE L.TEMPLATE_ID = @Id
        UNION ALL
        SELECT T.DOCUMENT_ID, T.DOCUMENT_NAME, T.DESCRIPTION, T.DOCUMENT_PATH, T.FILE_NAME, 0 AS IS_MASTER
        FROM EMAIL_TEMPLATE_DOCUMENT T
        WHERE T.TEMPLATE_ID = @Id
    ELSE IF @CallType = '7'
    BEGIN
        DELETE FROM EMAIL_TEMPLATE_DOCUMENT WHERE DOCUMENT_ID = @Id
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
    END
    ELSE IF @CallType = '8'
        UPDATE MST_EMAIL_TEMPLATE SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE TEMPLATE_ID = @Id
END
GO

-- @CallType: 1 lists the master e-mail documents, by name: DOCUMENT_ID, DOCUMENT_NAME, DESCRIPTION,
-- DOCUMENT_PATH, FILE_NAME, CREATION_DATE (dd/mm/yyyy); 2 deletes master document @EditId, taking
-- it off the templates that attach it, and returns SUCCESS 1, or 0 when there is none; 3 adds the
-- documents that @DocumentsName, @Descriptions, @DocumentsPath and @FilesName list item by item,
-- separated by '|' (an item without a name is skipped).
CREATE PROCEDURE teltatix_spMasterEmailDocument
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @DocumentsName NVARCHAR(4000) = NULL,
    @Descriptions NVARCHAR(4000) = NULL,
    @DocumentsPath NVARCHAR(4000) = NULL,
    @FilesName NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @i INT, @Item NVARCHAR(200)
    SET @Id = CAST(ISNULL(NULLIF(LTRIM(RTRIM(@EditId)), ''), '0') AS INT)
    IF @CallType = '1'
        SELECT DOCUMENT_ID, DOCUMENT_NAME, DESCRIPTION, DOCUMENT_PATH, FILE_NAME,
               CONVERT(VARCHAR(10), CREATION_DATE, 103) AS CREATION_DATE
        FROM MST_EMAIL_DOCUMENT
        ORDER BY DOCUMENT_NAME
    ELSE IF @CallType = '2'
    BEGIN
        DELETE FROM MST_EMAIL_DOCUMENT WHERE DOCUMENT_ID = @Id
        IF @@ROWCOUNT = 0
            SELECT 0 AS SUCCESS
        ELSE
        BEGIN
            DELETE FROM EMAIL_TEMPLATE_MASTER_DOCUMENT WHERE DOCUMENT_ID = @Id
            SELECT 1 AS SUCCESS
        END
    END
    ELSE IF @CallType = '3'
    BEGIN
        SET @i = 1
        SET @Item = dbo.teltatix_fnListItem(@DocumentsName, '|', 1)
        WHILE @Item IS NOT NULL
        BEGIN
            IF @Item <> ''
                INSERT INTO MST_EMAIL_DOCUMENT (DOCUMENT_NAME, DESCRIPTION, DOCUMENT_PATH, FILE_NAME)
                VALUES (@Item, dbo.teltatix_fnListItem(@Descriptions, '|', @i),
                        dbo.teltatix_fnListItem(@DocumentsPath, '|', @i), dbo.teltatix_fnListItem(@FilesName, '|', @i))
            SET @i = @i + 1
            SET @Item = dbo.teltatix_fnListItem(@DocumentsName, '|', @i)
        END
    END
END
GO

-- An SMS message. STATUS is where it stands: 1 unsent (composed), 2 received, 3 sent.
-- MESSAGE_STATUS is the compose page's choice for an unsent message: 1 ready to send, 0 a draft
-- (received messages keep 0). DESTINATION is the number it goes to, or for a received message the
-- number it came from. MASTER_TYPE and MASTER_ID name whom it is to or from: 1 a contractor, 2 a
-- sub-contractor. BATCH_NO numbers the batch a sent message went out in.
CREATE TABLE SMS_MESSAGE (
    MESSAGE_ID INT IDENTITY(1,1) PRIMARY KEY,
    DESTINATION NVARCHAR(50) NULL,
    MESSAGE NVARCHAR(1000) NULL,
    STATUS INT NOT NULL DEFAULT 1,
    MESSAGE_STATUS INT NOT NULL DEFAULT 0,
    MASTER_TYPE INT NULL,
    MASTER_ID INT NULL,
    BATCH_NO INT NULL,
    USER_ID INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    RECEIVED_DATE DATETIME NULL,
    SENT_DATE DATETIME NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- The SMS gateway account; each save adds a row and leaves the earlier ones inactive.
CREATE TABLE SMS_ACCOUNT (
    ACCOUNT_ID INT IDENTITY(1,1) PRIMARY KEY,
    SMS_UNAME NVARCHAR(100) NOT NULL,
    SMS_PASSWORD NVARCHAR(100) NULL,
    IS_ACTIVE BIT NOT NULL DEFAULT 1,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- The name of the contractor (@MasterType 1) or sub-contractor (2) @MasterId; '' for any other.
CREATE FUNCTION teltatix_fnSmsName (@MasterType INT, @MasterId INT)
RETURNS NVARCHAR(310)
AS
BEGIN
    DECLARE @Name NVARCHAR(310)
    IF @MasterType = 1
        SELECT @Name = NAME FROM CONTRACTOR WHERE CONTRACTOR_ID = @MasterId
    ELSE IF @MasterType = 2
        SELECT @Name = dbo.icml_fnSubContractorName(FIRST_NAME, MIDDLE_NAME, LAST_NAME) FROM SUB_CONTRACTOR WHERE SUB_CONTRACTOR_ID = @MasterId
    RETURN ISNULL(@Name, '')
END
GO

-- @CALL_TYPE: 1 adds a message (STATUS @STATUS, MESSAGE_STATUS @MESSAGE_STATUS, to @DESTINATION,
-- for master @MASTER_TYPE/@MASTER_ID, by user @USER_ID) and returns its MESSAGE_ID, or 0 when the
-- destination or the message is blank; 2 returns message @MESSAGE_ID with Name, its recipient's.
CREATE PROCEDURE teltatix_spComposeMessage
    @CALL_TYPE INT = NULL,
    @MESSAGE_ID INT = NULL,
    @DESTINATION NVARCHAR(50) = NULL,
    @MESSAGE NVARCHAR(1000) = NULL,
    @STATUS INT = 1,
    @MASTER_TYPE INT = NULL,
    @MASTER_ID INT = NULL,
    @USER_ID NVARCHAR(20) = NULL,
    @MESSAGE_STATUS INT = 0
AS
BEGIN
    SET NOCOUNT ON
    IF @CALL_TYPE = 1
    BEGIN
        IF LTRIM(RTRIM(ISNULL(@DESTINATION, ''))) = '' OR LTRIM(RTRIM(ISNULL(@MESSAGE, ''))) = ''
        BEGIN
            SELECT 0 AS MESSAGE_ID
            RETURN
        END
        INSERT INTO SMS_MESSAGE (DESTINATION, MESSAGE, STATUS, MESSAGE_STATUS, MASTER_TYPE, MASTER_ID, USER_ID)
        VALUES (LTRIM(RTRIM(@DESTINATION)), @MESSAGE, ISNULL(@STATUS, 1), ISNULL(@MESSAGE_STATUS, 0),
                NULLIF(@MASTER_TYPE, 0), NULLIF(@MASTER_ID, 0), NULLIF(@USER_ID, ''))
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS MESSAGE_ID
    END
    ELSE IF @CALL_TYPE = 2
        SELECT MESSAGE_ID, DESTINATION, MESSAGE, STATUS, MESSAGE_STATUS, MASTER_TYPE, MASTER_ID,
               dbo.teltatix_fnSmsName(MASTER_TYPE, MASTER_ID) AS Name, USER_ID,
               CONVERT(VARCHAR(10), CREATION_DATE, 103) AS CREATION_DATE
        FROM SMS_MESSAGE
        WHERE MESSAGE_ID = @MESSAGE_ID
END
GO

-- @CALL_TYPE:
-- 1 returns message @messageNo, when it has STATUS @status (NULL any): MESSAGE_ID, destination,
--   Name (whom it is to or from), MESSAGE, MASTER_ID, MASTER_TYPE, STATUS, MESSAGE_STATUS,
--   CREATION_DATE, REVECEIVED_DATE and SENT_DATE (dd/mm/yyyy hh:mi:ss). With @condition 'NEXT'
--   or 'PREVIOUS' it returns instead the message of that status after or before @messageNo; any
--   other @condition ('' or 'VIEW') the message itself.
-- 2 lists the messages of STATUS @status, newest first (columns as 1).
-- 3 saves the gateway account: user @uname, password @password, active @active; the earlier
--   account is left inactive. Returns 1, or 0 when @uname is blank.
-- 4 lists the phone numbers of sub-contractor @masterID (mobile, then home), when it takes SMS
--   (SENDSMS): PHONE_ID and PHONE_NUMBER, both the number.
-- 5 the same for the contractor (@masterType '1': its contact's phone, then its own) or the
--   sub-contractor ('2') @masterID: phoneNo, with FName, its first name (a contractor's name).
-- 6 returns the active gateway account: sms_uname, sms_password (no row when there is none).
-- 7 changes unsent message @messageID: destination @desination, text @Message, master
--   @masterType/@masterID, MESSAGE_STATUS @Status. Returns 1, or 0 when there is no such unsent
--   message or the destination or text is blank.
-- 8 marks the unsent messages @messageID (ids separated by ',') sent, in one new batch, and
--   returns how many as SUCCESS.
-- 9 keeps a message received from number @sender (@Message, received @recvDate, dd/mm/yyyy
--   hh:mi:ss, or now when blank) with STATUS @status; the sub-contractor whose mobile or home
--   number it is becomes its master.
-- 10 deletes the messages @messageID (ids separated by ',') and returns how many as SUCCESS.
-- 11 returns the messages @strSmsIds (ids separated by ',') that are unsent and ready to send, as
--   the gateway takes them: MESSAGE_ID, DESTINATION (without blanks), MESSAGE.
CREATE PROCEDURE teltatix_SMS
    @CALL_TYPE INT = NULL,
    @messageNo INT = NULL,
    @messageID NVARCHAR(4000) = NULL,
    @status INT = NULL,
    @condition NVARCHAR(20) = NULL,
    @uname NVARCHAR(100) = NULL,
    @password NVARCHAR(100) = NULL,
    @active BIT = 1,
    @masterID INT = NULL,
    @masterType NVARCHAR(10) = NULL,
    @desination NVARCHAR(50) = NULL,
    @Message NVARCHAR(1000) = NULL,
    @sender NVARCHAR(50) = NULL,
    @recvDate NVARCHAR(30) = NULL,
    @strSmsIds NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @i INT, @Item NVARCHAR(20), @Batch INT, @Sub INT
    DECLARE @Ids TABLE (MESSAGE_ID INT)
    DECLARE @Phones TABLE (POS INT, PHONE NVARCHAR(50), FNAME NVARCHAR(200))
    IF @CALL_TYPE = 8 OR @CALL_TYPE = 10 OR @CALL_TYPE = 11
    BEGIN
        SET @i = 1
        SET @Item = dbo.teltatix_fnListItem(ISNULL(@messageID, @strSmsIds), ',', 1)
        WHILE @Item IS NOT NULL
        BEGIN
            INSERT INTO @Ids (MESSAGE_ID) SELECT MESSAGE_ID FROM SMS_MESSAGE WHERE CAST(MESSAGE_ID AS NVARCHAR(20)) = @Item
            SET @i = @i + 1
            SET @Item = dbo.teltatix_fnListItem(ISNULL(@messageID, @strSmsIds), ',', @i)
        END
    END
    IF @CALL_TYPE = 1 OR @CALL_TYPE = 2
    BEGIN
        SET @Id = @messageNo
        IF @CALL_TYPE = 1 AND @condition = 'NEXT'
            SELECT @Id = MIN(MESSAGE_ID) FROM SMS_MESSAGE WHERE MESSAGE_ID > @messageNo AND (@status IS NULL OR STATUS = @status)
        ELSE IF @CALL_TYPE = 1 AND @condition = 'PREVIOUS'
            SELECT @Id = MAX(MESSAGE_ID) FROM SMS_MESSAGE WHERE MESSAGE_ID < @messageNo AND (@status IS NULL OR STATUS = @status)
        SELECT MESSAGE_ID, DESTINATION AS destination, dbo.teltatix_fnSmsName(MASTER_TYPE, MASTER_ID) AS Name, MESSAGE,
               MASTER_ID, MASTER_TYPE, STATUS, MESSAGE_STATUS,
               CONVERT(VARCHAR(10), CREATION_DATE, 103) + ' ' + CONVERT(VARCHAR(8), CREATION_DATE, 108) AS CREATION_DATE,
               CONVERT(VARCHAR(10), RECEIVED_DATE, 103) + ' ' + CONVERT(VARCHAR(8), RECEIVED_DATE, 108) AS REVECEIVED_DATE,
               CONVERT(VARCHAR(10), SENT_DATE, 103) + ' ' + CONVERT(VARCHAR(8), SENT_DATE, 108) AS SENT_DATE
        FROM SMS_MESSAGE
        WHERE (@CALL_TYPE = 2 OR MESSAGE_ID = @Id) AND (@status IS NULL OR STATUS = @status)
        ORDER BY MESSAGE_ID DESC
    END
    ELSE IF @CALL_TYPE = 3
    BEGIN
        IF LTRIM(RTRIM(ISNULL(@uname, ''))) = ''
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE SMS_ACCOUNT SET IS_ACTIVE = 0
        INSERT INTO SMS_ACCOUNT (SMS_UNAME, SMS_PASSWORD, IS_ACTIVE) VALUES (LTRIM(RTRIM(@uname)), @password, ISNULL(@active, 1))
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CALL_TYPE = 4 OR @CALL_TYPE = 5
    BEGIN
        IF @CALL_TYPE = 4 OR @masterType = '2'
        BEGIN
            INSERT INTO @Phones (POS, PHONE, FNAME)
            SELECT 1, MOBILEPHONE, FIRST_NAME FROM SUB_CONTRACTOR WHERE SUB_CONTRACTOR_ID = @masterID AND SENDSMS = 1 AND IS_DELETED = 0
            INSERT INTO @Phones (POS, PHONE, FNAME)
            SELECT 2, HOMEPHONE, FIRST_NAME FROM SUB_CONTRACTOR WHERE SUB_CONTRACTOR_ID = @masterID AND SENDSMS = 1 AND IS_DELETED = 0
        END
        ELSE IF @masterType = '1'
        BEGIN
            INSERT INTO @Phones (POS, PHONE, FNAME) SELECT 1, CONTACT_PHONE, NAME FROM CONTRACTOR WHERE CONTRACTOR_ID = @masterID
            INSERT INTO @Phones (POS, PHONE, FNAME) SELECT 2, PHONE, NAME FROM CONTRACTOR WHERE CONTRACTOR_ID = @masterID
        END
        DELETE FROM @Phones WHERE LTRIM(RTRIM(ISNULL(PHONE, ''))) = ''
        IF @CALL_TYPE = 4
            SELECT PHONE AS PHONE_ID, PHONE AS PHONE_NUMBER FROM @Phones ORDER BY POS
        ELSE
            SELECT PHONE AS phoneNo, FNAME AS FName FROM @Phones ORDER BY POS
    END
    ELSE IF @CALL_TYPE = 6
        SELECT TOP 1 SMS_UNAME AS sms_uname, SMS_PASSWORD AS sms_password
        FROM SMS_ACCOUNT WHERE IS_ACTIVE = 1 ORDER BY ACCOUNT_ID DESC
    ELSE IF @CALL_TYPE = 7
    BEGIN
        SET @Id = CAST(ISNULL(NULLIF(LTRIM(RTRIM(@messageID)), ''), '0') AS INT)
        IF LTRIM(RTRIM(ISNULL(@desination, ''))) = '' OR LTRIM(RTRIM(ISNULL(@Message, ''))) = ''
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE SMS_MESSAGE SET DESTINATION = LTRIM(RTRIM(@desination)), MESSAGE = @Message,
            MASTER_TYPE = CAST(NULLIF(NULLIF(@masterType, ''), '0') AS INT), MASTER_ID = NULLIF(@masterID, 0),
            MESSAGE_STATUS = ISNULL(@status, MESSAGE_STATUS), UPDATION_DATE = GETDATE()
        WHERE MESSAGE_ID = @Id AND STATUS = 1
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
    END
    ELSE IF @CALL_TYPE = 8
    BEGIN
        SELECT @Batch = ISNULL(MAX(BATCH_NO), 0) + 1 FROM SMS_MESSAGE
        UPDATE SMS_MESSAGE SET STATUS = 3, SENT_DATE = GETDATE(), BATCH_NO = @Batch
        WHERE STATUS = 1 AND MESSAGE_ID IN (SELECT MESSAGE_ID FROM @Ids)
        SELECT @@ROWCOUNT AS SUCCESS
    END
    ELSE IF @CALL_TYPE = 9
    BEGIN
        SET @sender = LTRIM(RTRIM(ISNULL(@sender, '')))
        SELECT @Sub = MIN(SUB_CONTRACTOR_ID) FROM SUB_CONTRACTOR
        WHERE IS_DELETED = 0 AND (MOBILEPHONE = @sender OR HOMEPHONE = @sender)
        INSERT INTO SMS_MESSAGE (DESTINATION, MESSAGE, STATUS, MASTER_TYPE, MASTER_ID, RECEIVED_DATE)
        VALUES (@sender, @Message, ISNULL(@status, 2), CASE WHEN @Sub IS NULL THEN NULL ELSE 2 END, @Sub,
                ISNULL(CONVERT(DATETIME, NULLIF(@recvDate, ''), 103), GETDATE()))
    END
    ELSE IF @CALL_TYPE = 10
    BEGIN
        DELETE FROM SMS_MESSAGE WHERE MESSAGE_ID IN (SELECT MESSAGE_ID FROM @Ids)
        SELECT @@ROWCOUNT AS SUCCESS
    END
    ELSE IF @CALL_TYPE = 11
        SELECT MESSAGE_ID, REPLACE(DESTINATION, ' ', '') AS DESTINATION, MESSAGE
        FROM SMS_MESSAGE
        WHERE STATUS = 1 AND MESSAGE_STATUS = 1 AND MESSAGE_ID IN (SELECT MESSAGE_ID FROM @Ids)
        ORDER BY MESSAGE_ID
END
GO

-- @CALLTYPE: 1 lists the batches SMS messages were sent in, newest first: BATCH_NO, SENT_DATE
-- (dd/mm/yyyy hh:mi:ss), MESSAGES (how many); 2 lists the messages sent in batch @BATCH_NO:
-- MESSAGE_ID, DESTINATION, Name (whom it went to), MESSAGE, SENT_DATE.
CREATE PROCEDURE teltatix_spGetSMSList
    @CALLTYPE NVARCHAR(10) = NULL,
    @BATCH_NO NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Batches TABLE (BATCH_NO INT, SENT DATETIME, MESSAGES INT)
    IF @CALLTYPE = '1'
    BEGIN
        INSERT INTO @Batches (BATCH_NO, SENT, MESSAGES)
        SELECT BATCH_NO, MAX(SENT_DATE), COUNT(*) FROM SMS_MESSAGE WHERE STATUS = 3 AND BATCH_NO IS NOT NULL GROUP BY BATCH_NO
        SELECT BATCH_NO, CONVERT(VARCHAR(10), SENT, 103) + ' ' + CONVERT(VARCHAR(8), SENT, 108) AS SENT_DATE, MESSAGES
        FROM @Batches
        ORDER BY BATCH_NO DESC
    END
    ELSE IF @CALLTYPE = '2'
        SELECT MESSAGE_ID, DESTINATION, dbo.teltatix_fnSmsName(MASTER_TYPE, MASTER_ID) AS Name, MESSAGE,
               CONVERT(VARCHAR(10), SENT_DATE, 103) + ' ' + CONVERT(VARCHAR(8), SENT_DATE, 108) AS SENT_DATE
        FROM SMS_MESSAGE
        WHERE STATUS = 3 AND CAST(BATCH_NO AS NVARCHAR(20)) = @BATCH_NO
        ORDER BY MESSAGE_ID
END
GO
