<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.Register" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>用户注册</title>
</head>
<body style="font-size:14px">
	<form id="Form1" method="post" runat="server">
		<table cellpadding="4">
			<tr><td colspan="2" style="background:#336699; color:white"><b>用户注册/个人资料</b> <asp:Label id="RegErrorLB" runat="server"></asp:Label></td></tr>
			<tr>
				<td>真实姓名:</td>
				<td><asp:TextBox id="NameTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="NameTB" ErrorMessage="请输入真实姓名"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>性别:</td>
				<td><asp:RadioButton id="Gender1CB" runat="server" GroupName="Gender" Text="男"></asp:RadioButton>
					<asp:RadioButton id="Gender2CB" runat="server" GroupName="Gender" Text="女"></asp:RadioButton></td>
			</tr>
			<tr>
				<td>省份:</td>
				<td><select id="ProvinceDL" runat="server" DataTextField="Province" DataValueField="Id"></select>
					<asp:RequiredFieldValidator id="RequiredFieldValidator2" runat="server" ControlToValidate="ProvinceDL" ErrorMessage="请选择省份"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>出生日期:</td>
				<td><asp:TextBox id="BirthDayTB" runat="server"></asp:TextBox> (如 1980-01-31)
					<asp:RequiredFieldValidator id="RequiredFieldValidator3" runat="server" ControlToValidate="BirthDayTB" ErrorMessage="请输入出生日期" Display="Dynamic"></asp:RequiredFieldValidator>
					<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="BirthDayTB" ValidationExpression="\d{4}-\d{2}-\d{2}" ErrorMessage="格式: yyyy-mm-dd" Display="Dynamic"></asp:RegularExpressionValidator></td>
			</tr>
			<tr>
				<td>地址:</td>
				<td><asp:TextBox id="AddressTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator4" runat="server" ControlToValidate="AddressTB" ErrorMessage="请输入地址"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>邮政编码:</td>
				<td><asp:TextBox id="ZipTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator5" runat="server" ControlToValidate="ZipTB" ErrorMessage="请输入邮政编码" Display="Dynamic"></asp:RequiredFieldValidator>
					<asp:RegularExpressionValidator id="RegularExpressionValidator2" runat="server" ControlToValidate="ZipTB" ValidationExpression="\d{6}" ErrorMessage="邮政编码为6位数字" Display="Dynamic"></asp:RegularExpressionValidator></td>
			</tr>
			<tr>
				<td>用户名:</td>
				<td><asp:TextBox id="UserNameTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator6" runat="server" ControlToValidate="UserNameTB" ErrorMessage="请输入用户名"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>电子邮件:</td>
				<td><asp:TextBox id="EmailTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator7" runat="server" ControlToValidate="EmailTB" ErrorMessage="请输入电子邮件" Display="Dynamic"></asp:RequiredFieldValidator>
					<asp:RegularExpressionValidator id="RegularExpressionValidator3" runat="server" ControlToValidate="EmailTB" ValidationExpression="\S+@\S+\.\S+" ErrorMessage="电子邮件格式不对" Display="Dynamic"></asp:RegularExpressionValidator></td>
			</tr>
			<tr>
				<td>密码:</td>
				<td><asp:TextBox id="PwdTB" runat="server" TextMode="Password"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator8" runat="server" ControlToValidate="PwdTB" ErrorMessage="请输入密码"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>确认密码:</td>
				<td><asp:TextBox id="PwdRepeatTB" runat="server" TextMode="Password"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator9" runat="server" ControlToValidate="PwdRepeatTB" ErrorMessage="请再输入一次密码" Display="Dynamic"></asp:RequiredFieldValidator>
					<asp:CompareValidator id="CompareValidator1" runat="server" ControlToValidate="PwdRepeatTB" ControlToCompare="PwdTB" ErrorMessage="两次输入的密码不一致" Display="Dynamic"></asp:CompareValidator></td>
			</tr>
			<tr>
				<td>密码提示问题:</td>
				<td><asp:TextBox id="SecurityTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator10" runat="server" ControlToValidate="SecurityTB" ErrorMessage="请输入密码提示问题"></asp:RequiredFieldValidator></td>
			</tr>
			<tr>
				<td>提示问题答案:</td>
				<td><asp:TextBox id="SecurityAnswerTB" runat="server"></asp:TextBox>
					<asp:RequiredFieldValidator id="RequiredFieldValidator11" runat="server" ControlToValidate="SecurityAnswerTB" ErrorMessage="请输入提示问题答案"></asp:RequiredFieldValidator></td>
			</tr>
			<tr><td></td><td><asp:Button id="RegBt" runat="server" Text="注册"></asp:Button><asp:Button id="ModBt" runat="server" Text="修改"></asp:Button></td></tr>
		</table>
	</form>
</body>
</html>
