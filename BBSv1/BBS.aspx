<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.BBS" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.01 Frameset//EN">
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>BBSv1 论坛</title>
</head>
<frameset rows="40,*" frameborder="0">
	<frame name="title" src="Title.aspx" scrolling="no" noresize>
	<frame name="main" src="<%=Server.HtmlEncode(sNavUrl)%>">
</frameset>
</html>
