<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.main" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.01 Frameset//EN">
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>BBSv1 论坛</title>
</head>
<frameset cols="180,*">
	<frame name="menu" src="Menu.aspx">
	<frame name="content" src="<%=Server.HtmlEncode(sNavUrl)%>">
</frameset>
</html>
