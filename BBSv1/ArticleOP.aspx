<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.ArticleOP" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>主题操作</title>
</head>
<body style="font-size:14px">
	<p><%= iResult %></p>
	<p><a href="javascript:history.back()">返回</a></p>
</body>
</html>
