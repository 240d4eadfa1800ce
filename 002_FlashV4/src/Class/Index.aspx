<%@ Page Language="C#" Inherits="FlashV4.Class.Index" %>
<html>
<head runat="server">
<title>$title $Od 第$page页 - $mapp</title>
<!--# include virtual="/inc/head.html" -->
<%= keys %>
<%= desc %>
</head>
<body>
<!--# include virtual="/inc/top.html" -->
<!--# include virtual="/adv/cls1.html" -->
<h1><a href="/class?<%= cid %>_0_1.html"><%= cname %></a></h1>
<div class="sort"><a href="/class?<%= cid %>_0_1.html">按更新排序</a> <a href="/class?<%= cid %>_1_1.html">按下载排序</a> <a href="/class?<%= cid %>_3_1.html">按名称排序</a></div>
<!--# include virtual="/adv/cls2.html" -->
<ul class="list">
<asp:Repeater ID="rplist" runat="server">
<ItemTemplate><li><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a> <%# Eval("dtime") %></li></ItemTemplate>
</asp:Repeater>
</ul>
<div class="pager"><%= PgNo %></div>
<!--# include virtual="/adv/cls3.html" -->
<!--# include virtual="/inc/links.html" -->
<!--# include virtual="/inc/foot.html" -->
</body>
</html>
