<%@ Page language="c#" Codebehind="windialog.cs" AutoEventWireup="false" Inherits="gg.windialog" %>
<!DOCTYPE html>
<html>
	<head>
		<title>windialog</title>
	</head>
	<frameset rows="*">
		<frame name="main" src="<%# PageUrl %>">
	</frameset>
</html>
