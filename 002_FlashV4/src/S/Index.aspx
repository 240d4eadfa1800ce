<%@ Page Language="C#" Inherits="FlashV4.S.Index" %>
<html>
<head id="Head1" runat="server">
<title>$title 第$page页 - $mapp</title>
<!--# include virtual="/inc/head.html" -->
<%= keys %>
<%= desc %>
</head>
<body>
<!--# include virtual="/inc/top.html" -->
<h1>搜索：<%= s %></h1>
<ul class="list">
<asp:Repeater ID="rplist" runat="server">
<ItemTemplate><li><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a> <%# Eval("dtime") %></li></ItemTemplate>
</asp:Repeater>
</ul>
<div class="pager"><%= PgNo %></div>
<!--# include virtual="/inc/links.html" -->
<!--# include virtual="/inc/foot.html" -->
</body>
</html>
