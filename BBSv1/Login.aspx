<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.Login" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>用户登录</title>
</head>
<body style="font-size:14px">
	<form id="Form1" method="post" runat="server">
		<table cellpadding="4">
			<tr><td colspan="2" style="background:#336699; color:white"><b>用户登录</b></td></tr>
			<tr>
				<td>用户名:</td>
				<td><asp:TextBox id="tbUserName" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbUserName" ErrorMessage="请输入用户名"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>密码:</td>
				<td><asp:TextBox id="tbPwd" runat="server" TextMode="Password"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator2" runat="server" ControlToValidate="tbPwd" ErrorMessage="请输入密码"></asp:RequiredFieldValidator></td>
			</tr>
			<tr><td></td><td><asp:ImageButton id="ImageButton1" runat="server" ImageUrl="images/login.gif" AlternateText="登录"></asp:ImageButton></td></tr>
		</table>
		<asp:Label id="lMessage" runat="server"></asp:Label>
	</form>
</body>
</html>
