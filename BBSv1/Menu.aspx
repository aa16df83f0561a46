<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.Menu" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>版面列表</title>
	<style>.title { background:#336699; color:white; font-weight:bold; padding:4px; margin-top:6px } .item { padding:3px 12px }</style>
</head>
<body style="font-size:14px">
	<script language="javascript">
	// BoardList() 输出的 addtitle/additem 调用: 每个分区一个标题, 每个版面一个链接
	var outlookbar={
		addtitle:function(text){var d=document.createElement("div");d.className="title";d.appendChild(document.createTextNode(text));document.body.appendChild(d);return d;},
		additem:function(text,t,id){var a=document.createElement("a");a.href="ListArticle.aspx?BoardID="+id;a.target="content";a.appendChild(document.createTextNode(text));var d=document.createElement("div");d.className="item";d.appendChild(a);document.body.appendChild(d);}
	};
	</script>
	<% BoardList(); %>
</body>
</html>
