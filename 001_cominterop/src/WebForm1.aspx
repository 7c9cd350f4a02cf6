<%@ Page language="c#" Codebehind="WebForm1.aspx.cs" AutoEventWireup="false" Inherits="cominterop.WebForm1" %>
<!DOCTYPE html>
<html>
	<head>
		<title>WebForm1</title>
		<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
	</head>
	<body>
		<form id="Form1" method="post" runat="server">
			<asp:DataGrid id="DataGrid1" runat="server"></asp:DataGrid>
			<asp:TextBox id="xlfile" runat="server"></asp:TextBox>
			<asp:Button id="export2excel" runat="server" Text="Export to Excel"></asp:Button>
		</form>
	</body>
</html>
