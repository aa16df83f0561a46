-- BBSv1 数据库: 表、存储过程和初始数据 (SQL Server, 在新数据库上运行一次)
CREATE TABLE KL_BBS_UserInfo (
	Id int IDENTITY(1,1) PRIMARY KEY,
	UserName nvarchar(50) NOT NULL UNIQUE,
	Pwd nvarchar(50) NOT NULL,
	Email nvarchar(100) NULL,
	Name nvarchar(50) NULL,
	Sex bit NULL,
	BirthDay datetime NULL,
	Address nvarchar(200) NULL,
	Province nvarchar(50) NULL,
	PostCode nvarchar(20) NULL,
	Question nvarchar(100) NULL,
	Answer nvarchar(100) NULL,
	OriginPwd nvarchar(50) NULL,
	Type int NULL,
	UserPower int NOT NULL DEFAULT 0,
	RegDate datetime NOT NULL DEFAULT (getdate())
)
GO
CREATE TABLE KL_BBS_BoardType (
	ID int NOT NULL PRIMARY KEY,
	BoardType nvarchar(100) NOT NULL UNIQUE,
	BoardAlive int NOT NULL DEFAULT 0,
	RegDate datetime NOT NULL DEFAULT (getdate())
)
GO
CREATE TABLE KL_BBS_Board (
	ID int IDENTITY(1,1) PRIMARY KEY,
	BoardID int NOT NULL UNIQUE,
	BoardType int NOT NULL REFERENCES KL_BBS_BoardType(ID),
	BoardExp nvarchar(200) NULL,
	BoardOwn int NULL,
	BoardOwn1 int NULL,
	BoardOwn2 int NULL,
	BoardLive int NOT NULL DEFAULT 1
)
GO
CREATE TABLE KL_BBS_Article (
	ArticleID int IDENTITY(1,1) PRIMARY KEY,
	BoardId int NOT NULL,
	ParentID int NOT NULL DEFAULT 0,
	UserName nvarchar(50) NULL,
	Title nvarchar(200) NULL,
	Content ntext NULL,
	IP varchar(50) NULL,
	Face int NULL,
	Essential int NOT NULL DEFAULT 0,
	PostDate datetime NOT NULL DEFAULT (getdate())
)
GO
CREATE TABLE KL_Province (
	Id int NOT NULL PRIMARY KEY,
	Province nvarchar(50) NOT NULL
)
GO
INSERT INTO KL_Province (Id, Province) VALUES (1, N'北京'), (2, N'天津'), (3, N'上海'), (4, N'重庆'), (5, N'河北'), (6, N'山西'),
	(7, N'内蒙古'), (8, N'辽宁'), (9, N'吉林'), (10, N'黑龙江'), (11, N'江苏'), (12, N'浙江'), (13, N'安徽'), (14, N'福建'),
	(15, N'江西'), (16, N'山东'), (17, N'河南'), (18, N'湖北'), (19, N'湖南'), (20, N'广东'), (21, N'广西'), (22, N'海南'),
	(23, N'四川'), (24, N'贵州'), (25, N'云南'), (26, N'西藏'), (27, N'陕西'), (28, N'甘肃'), (29, N'青海'), (30, N'宁夏'),
	(31, N'新疆'), (32, N'香港'), (33, N'澳门'), (34, N'台湾')
GO
INSERT INTO KL_BBS_UserInfo (UserName, Pwd, Email, Name, Sex, Province, OriginPwd, Type, UserPower)
VALUES (N'admin', N'admin', N'admin@localhost', N'管理员', 1, N'1', N'admin', 0, 1)
GO
-- @iFlag 0 注册, 1 修改; @iResult: 0 成功, 1 用户名已存在, 3 其它错误
CREATE PROCEDURE KL_Register
	@iFlag int, @sName varchar(255), @sProvince varchar(255), @sGender varchar(255), @sBirth varchar(255),
	@sAddress varchar(255), @iPostCode varchar(255), @sUserName varchar(255), @sEmail varchar(255),
	@sPwd varchar(255), @sPwdTemp varchar(255), @sQuestion varchar(255), @sAnswer varchar(255), @iResult int OUTPUT
AS
IF @iFlag=0
BEGIN
	IF EXISTS (SELECT Id FROM KL_BBS_UserInfo WHERE UserName=@sUserName)
		SELECT @iResult=1
	ELSE
	BEGIN
		INSERT INTO KL_BBS_UserInfo (UserName, Pwd, Email, Name, Sex, BirthDay, Address, Province, PostCode, Question, Answer, OriginPwd, Type, UserPower)
		VALUES (@sUserName, @sPwd, @sEmail, @sName, @sGender, @sBirth, @sAddress, @sProvince, @iPostCode, @sQuestion, @sAnswer, @sPwdTemp, 0, 0)
		IF @@error<>0
			SELECT @iResult=3
		ELSE
			SELECT @iResult=0
	END
END
ELSE
BEGIN
	UPDATE KL_BBS_UserInfo SET Pwd=@sPwd, Email=@sEmail, Name=@sName, Sex=@sGender, BirthDay=@sBirth, Address=@sAddress,
		Province=@sProvince, PostCode=@iPostCode, Question=@sQuestion, Answer=@sAnswer
	WHERE UserName=@sUserName
	IF @@error<>0
		SELECT @iResult=3
	ELSE
		SELECT @iResult=0
END
GO
-- 版面主题分页, 新的在前; @CurrentPage 从 1 开始
CREATE PROCEDURE KL_BBS_ShowArticle
	@BoardId int, @CurrentPage int, @PageSize int, @ArticleId int, @PageCount int OUTPUT
AS
SELECT @PageCount=(COUNT(*)+@PageSize-1)/@PageSize FROM KL_BBS_Article WHERE BoardId=@BoardId AND ParentID=0
IF @PageCount<1
	SELECT @PageCount=1
SELECT ArticleID, BoardId, ParentID, UserName, Title, Content, IP, Face, Essential, PostDate
FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY ArticleID DESC) AS RowNo FROM KL_BBS_Article WHERE BoardId=@BoardId AND ParentID=0) AS T
WHERE RowNo>(@CurrentPage-1)*@PageSize AND RowNo<=@CurrentPage*@PageSize
ORDER BY RowNo
GO
-- 删除主题及其回复
CREATE PROCEDURE KL_BBS_DelArticle
	@iArticleId int
AS
DELETE FROM KL_BBS_Article WHERE ArticleID=@iArticleId OR ParentID=@iArticleId
GO
CREATE PROCEDURE KL_House_Article_new
	@BoardId int, @ParentID int, @UserName nvarchar(50), @Title nvarchar(200), @Content ntext,
	@IP varchar(50), @Face int, @Essential int
AS
INSERT INTO KL_BBS_Article (BoardId, ParentID, UserName, Title, Content, IP, Face, Essential)
VALUES (@BoardId, @ParentID, @UserName, @Title, @Content, @IP, @Face, @Essential)
GO
