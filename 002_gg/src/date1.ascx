<%@ Control Language="c#" AutoEventWireup="false" Codebehind="date1.cs" Inherits="gg.date1" %>
<input id="Text1" type="text" runat="server"><input id="Button1" type="button" value="..." onclick="doClick()" runat="server">
