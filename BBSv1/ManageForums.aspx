<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.ManageForums" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>版面管理</title>
</head>
<body style="font-size:14px">
	<form id="Form1" method="post" runat="server">
		<asp:Label id="lMessage" runat="server"></asp:Label>
		<asp:DataGrid id="dgBoard" runat="server" AutoGenerateColumns="False" DataKeyField="BoardID" AllowPaging="True" PageSize="10" AllowSorting="True" CellPadding="3" Width="100%">
			<HeaderStyle BackColor="#336699" ForeColor="White" Font-Bold="True"></HeaderStyle>
			<Columns>
				<asp:BoundColumn DataField="BoardID" HeaderText="编号" ReadOnly="True" SortExpression="BoardID"></asp:BoundColumn>
				<asp:TemplateColumn HeaderText="分区" SortExpression="BoardType">
					<ItemTemplate><asp:Label id="Label_BoardType" runat="server" Text='<%# DataBinder.Eval(Container.DataItem,"BoardType") %>'></asp:Label></ItemTemplate>
					<EditItemTemplate><asp:DropDownList id="Edit_BoardType" runat="server" DataSource='<%# ShowBoardType() %>' DataTextField="BoardType" DataValueField="ID" SelectedIndex='<%# GetBoardTypeIndex(DataBinder.Eval(Container.DataItem,"BoardType").ToString()) %>'></asp:DropDownList></EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="版面说明" SortExpression="BoardExp">
					<ItemTemplate><asp:Label id="Label_BoardExp" runat="server" Text='<%# DataBinder.Eval(Container.DataItem,"BoardExp") %>'></asp:Label></ItemTemplate>
					<EditItemTemplate><asp:TextBox id="Edit_BoardExp" runat="server" Text='<%# DataBinder.Eval(Container.DataItem,"BoardExp") %>'></asp:TextBox></EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="版主" SortExpression="UserName">
					<ItemTemplate><asp:Label id="Label_UserName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem,"UserName") %>'></asp:Label></ItemTemplate>
					<EditItemTemplate><asp:DropDownList id="Edit_UserName" runat="server" DataSource='<%# ShowUserName() %>' DataTextField="UserName" DataValueField="Id" SelectedIndex='<%# GetUserNameIndex(DataBinder.Eval(Container.DataItem,"UserName").ToString()) %>'></asp:DropDownList></EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="有效" SortExpression="BoardLive">
					<ItemTemplate><%# DataBinder.Eval(Container.DataItem,"BoardLive").ToString()=="1"?"是":"否" %></ItemTemplate>
					<EditItemTemplate><asp:CheckBox id="Edit_BoardAlive" runat="server" Checked='<%# DataBinder.Eval(Container.DataItem,"BoardLive").ToString()=="1" %>'></asp:CheckBox></EditItemTemplate>
				</asp:TemplateColumn>
				<asp:EditCommandColumn EditText="编辑" UpdateText="更新" CancelText="取消"></asp:EditCommandColumn>
				<asp:ButtonColumn Text="删除" CommandName="Delete"></asp:ButtonColumn>
			</Columns>
		</asp:DataGrid>
		<p>新版面: 分区 <asp:DropDownList id="Add_BoardType" runat="server" DataTextField="BoardType" DataValueField="BoardType"></asp:DropDownList>
			说明 <asp:TextBox id="tbBoardExp" runat="server"></asp:TextBox>
			版主 <asp:DropDownList id="Add_UserName" runat="server" DataTextField="UserName" DataValueField="UserName"></asp:DropDownList>
			<asp:Button id="Button1" runat="server" Text="添加" ValidationGroup="Add"></asp:Button>
			<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbBoardExp" ErrorMessage="请输入版面说明" ValidationGroup="Add"></asp:RequiredFieldValidator>
			<asp:Label id="lAddResult" runat="server"></asp:Label></p>
	</form>
</body>
</html>
