<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.Title" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>BBSv1</title>
</head>
<body style="margin:8px; background:#336699; color:white; font-size:14px">
	<b>BBSv1 论坛</b> &nbsp;
	<a style="color:white" href="BBS.aspx" target="_top">论坛首页</a> |
	<a style="color:white" href="Login.aspx?TarUrl=main.aspx" target="main">登录</a> |
	<a style="color:white" href="Register.aspx" target="main">注册/个人资料</a> |
	<a style="color:white" href="BBS.aspx?Login=1" target="_top">退出</a> |
	<a style="color:white" href="ManageForum.aspx" target="main">分区管理</a> |
	<a style="color:white" href="ManageForums.aspx" target="main">版面管理</a>
</body>
</html>
