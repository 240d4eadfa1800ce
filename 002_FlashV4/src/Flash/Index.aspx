<%@ Page Language="C#" Inherits="FlashV4.Flash.Index" %>
<html>
<head id="Head1" runat="server">
<title>$title - $cname - $mapp</title>
<!--# include virtual="/inc/head.html" -->
<%= keys %>
</head>
<body>
<!--# include virtual="/inc/top.html" -->
<div class="nav"><a href="/"><%= mapp %></a> &gt; <a href="/class?<%= cid %>_0_1.html"><%= cname %></a> &gt; <%= aname %></div>
<asp:Repeater ID="rp_file" runat="server">
<ItemTemplate><div class="game"><h1><%# Eval("name") %></h1>
<img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" />
<div class="des"><%# Eval("ubb") %></div>
<a href="/play?<%# Eval("id") %>.html">开始游戏</a> <a href="/replay?<%# Eval("id") %>_1.html">查看评论</a></div></ItemTemplate>
</asp:Repeater>
<!--# include virtual="/adv/adv_flash.html" -->
<form action="/replaya.aspx" method="post">
<input type="hidden" name="id" value="<%= id %>" /><input type="hidden" name="reid" value="0" />
<textarea name="des" rows="4" cols="60"></textarea><br />
验证码 <input type="text" name="code" size="6" /> <img src="/GetCode.aspx" alt="验证码" />
<input type="submit" value="发表评论" />
</form>
<div class="box"><h2>同类游戏</h2>
<asp:Repeater ID="rp0" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<!--# include virtual="/inc/links.html" -->
<!--# include virtual="/inc/foot.html" -->
</body>
</html>
