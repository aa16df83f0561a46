<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.ManageForum" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>分区管理</title>
</head>
<body style="font-size:14px">
	<form id="Form1" method="post" runat="server">
		<asp:Label id="lMessage" runat="server"></asp:Label>
		<asp:DataGrid id="dgBoardType" runat="server" AutoGenerateColumns="False" DataKeyField="ID" AllowPaging="True" PageSize="10" AllowSorting="True" CellPadding="3" Width="100%">
			<HeaderStyle BackColor="#336699" ForeColor="White" Font-Bold="True"></HeaderStyle>
			<Columns>
				<asp:BoundColumn DataField="ID" HeaderText="编号" ReadOnly="True" SortExpression="ID"></asp:BoundColumn>
				<asp:TemplateColumn HeaderText="分区名称" SortExpression="BoardType">
					<ItemTemplate><asp:Label id="Show_BoardType" runat="server" Text='<%# DataBinder.Eval(Container.DataItem,"BoardType") %>'></asp:Label></ItemTemplate>
					<EditItemTemplate><asp:TextBox id="Edit_BoardType" runat="server" Text='<%# DataBinder.Eval(Container.DataItem,"BoardType") %>'></asp:TextBox></EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="有效" SortExpression="BoardAlive">
					<ItemTemplate><%# DataBinder.Eval(Container.DataItem,"BoardAlive").ToString()=="1"?"是":"否" %></ItemTemplate>
					<EditItemTemplate><asp:CheckBox id="Edit_BoardAlive" runat="server" Checked='<%# DataBinder.Eval(Container.DataItem,"BoardAlive").ToString()=="1" %>'></asp:CheckBox></EditItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="RegDate" HeaderText="创建时间" ReadOnly="True" SortExpression="RegDate"></asp:BoundColumn>
				<asp:EditCommandColumn EditText="编辑" UpdateText="更新" CancelText="取消"></asp:EditCommandColumn>
				<asp:ButtonColumn Text="删除" CommandName="Delete"></asp:ButtonColumn>
			</Columns>
		</asp:DataGrid>
		<p>新分区: <asp:TextBox id="tbBoardType" runat="server"></asp:TextBox>
			<asp:Button id="Button1" runat="server" Text="添加" ValidationGroup="Add"></asp:Button>
			<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbBoardType" ErrorMessage="请输入分区名称" ValidationGroup="Add"></asp:RequiredFieldValidator>
			<asp:Label id="lAddResult" runat="server"></asp:Label></p>
	</form>
</body>
</html>
