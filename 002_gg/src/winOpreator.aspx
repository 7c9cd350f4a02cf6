<%@ Page language="c#" Codebehind="winOpreator.aspx.cs" AutoEventWireup="false" Inherits="gg.winOpreator" %>
<%@ Register TagPrefix="uc1" TagName="date1" Src="date1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Upload" Src="Upload.ascx" %>
<!DOCTYPE html>
<html>
	<head>
		<title>winOpreator</title>
		<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
		<script language="javascript">
		// hands v back to the window that opened the dialog, and closes the dialog
		function ReturnValue(v)
		{
			window.top.returnValue = v;
			window.top.close();
		}
		</script>
	</head>
	<body>
		<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
			<asp:Label id="lblCurrMsg" runat="server"></asp:Label>
			<table>
				<tr><td>ID</td><td><asp:TextBox id="txtID" runat="server" ReadOnly="True"></asp:TextBox></td></tr>
				<tr><td>標題</td><td><asp:TextBox id="txtCaption" runat="server"></asp:TextBox></td></tr>
				<tr><td>上傳者</td><td><asp:TextBox id="txtUploader" runat="server"></asp:TextBox></td></tr>
				<tr><td>上傳日期</td><td><uc1:date1 id="txtUploadDate" runat="server"></uc1:date1></td></tr>
				<tr><td>開始顯示日期</td><td><uc1:date1 id="txtFromDate" runat="server"></uc1:date1></td></tr>
				<tr><td>最后顯示日期</td><td><uc1:date1 id="txtToDate" runat="server"></uc1:date1></td></tr>
				<tr><td>圖片</td><td><uc1:Upload id="txtPicture" runat="server"></uc1:Upload></td></tr>
				<tr><td>備注</td><td><asp:TextBox id="txtMemo" runat="server" TextMode="MultiLine"></asp:TextBox></td></tr>
			</table>
			<asp:LinkButton id="lnkSave" runat="server">保存</asp:LinkButton>
			<asp:LinkButton id="lnkDelete" runat="server">刪除</asp:LinkButton>
			<asp:LinkButton id="lnkQuit" runat="server">退出</asp:LinkButton>
			<asp:LinkButton id="lnkHelp" runat="server">幫助</asp:LinkButton>
			<asp:Label id="lblMsg" runat="server"></asp:Label>
		</form>
	</body>
</html>
