<%@ Page language="c#" AutoEventWireup="false" Inherits="BBSv1.ListArticleOP" %>
<html>
<head>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	<title>管理版面主题</title>
</head>
<body style="font-size:14px">
	<form id="Form1" method="post" runat="server">
		<asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="False" CellPadding="3" Width="100%">
			<HeaderStyle BackColor="#336699" ForeColor="White" Font-Bold="True"></HeaderStyle>
			<Columns>
				<asp:BoundColumn DataField="BoardType" HeaderText="版面"></asp:BoundColumn>
				<asp:TemplateColumn HeaderText="版主">
					<ItemTemplate><%# DataBinder.Eval(Container.DataItem,"UserName") %> <%# DataBinder.Eval(Container.DataItem,"UserName1") %> <%# DataBinder.Eval(Container.DataItem,"UserName2") %></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:DataGrid id="Datagrid2" runat="server" AutoGenerateColumns="False" CellPadding="3" Width="100%">
			<HeaderStyle BackColor="#336699" ForeColor="White" Font-Bold="True"></HeaderStyle>
			<Columns>
				<asp:TemplateColumn HeaderText="主题">
					<ItemTemplate><%# GetCoolGif((int)DataBinder.Eval(Container.DataItem,"Essential")) %><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"Title").ToString()) %></ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="作者">
					<ItemTemplate><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem,"UserName").ToString()) %></ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="发表时间">
					<ItemTemplate><%# FormatString(DataBinder.Eval(Container.DataItem,"PostDate").ToString(),"yyyy-MM-dd HH:mm") %></ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="大小">
					<ItemTemplate><%# GetStringLength(DataBinder.Eval(Container.DataItem,"Content").ToString()) %>字节</ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="操作">
					<ItemTemplate>
						<a href='ArticleOP.aspx?ArticleId=<%# DataBinder.Eval(Container.DataItem,"ArticleID") %>&amp;OP=0'>热门/取消热门</a>
						<a href='ArticleOP.aspx?ArticleId=<%# DataBinder.Eval(Container.DataItem,"ArticleID") %>&amp;OP=2' onclick="return confirm('确定删除该主题及其回复?')">删除</a>
					</ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<p><%= ShowPageInfo(iPageCount,iCurrentPageIndex) %></p>
		<p><a href="<%= Manage() %>">返回版面</a></p>
	</form>
</body>
</html>
