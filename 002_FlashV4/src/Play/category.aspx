<%@ Page Language="C#" Inherits="FlashV4.Play.Index" %>
<html>
<head id="Head1" runat="server">
<title>$title - $cname - $mapp</title>
<!--# include virtual="/inc/head.html" -->
<%= keys %>
</head>
<body>
<!--# include virtual="/inc/top.html" -->
<div class="nav"><a href="/"><%= mapp %></a> &gt; <a href="/class?<%= cid %>_0_1.html"><%= cname %></a> &gt; <a href="/flash?<%= id %>.html"><%= aname %></a></div>
<asp:Repeater ID="rp_file" runat="server">
<ItemTemplate><div class="play"><h1><%# Eval("name") %></h1>
<embed src="<%# Eval("url") %>" width="640" height="480" type="application/x-shockwave-flash"></embed></div></ItemTemplate>
</asp:Repeater>
<!--# include virtual="/adv/adv_play.html" -->
<div class="box"><h2>最新评论</h2> <a href="/replay?<%= id %>_1.html">全部评论</a>
<asp:Repeater ID="rpreplay" runat="server">
<ItemTemplate><div class="re"><%# Eval("redes") %><%# Eval("des") %> <span><%# Eval("ip1") %> <%# Eval("dtime") %></span></div></ItemTemplate>
</asp:Repeater>
</div>
<!--# include virtual="/inc/links.html" -->
<!--# include virtual="/inc/foot.html" -->
</body>
</html>
