<%@ Page Language="C#" Inherits="FlashV4.Replay.Index" %>
<html>
<head id="Head1" runat="server">
<title>$title 评论 第$page页 - $cname - $mapp</title>
<!--# include virtual="/inc/head.html" -->
<%= keys %>
</head>
<body>
<!--# include virtual="/inc/top.html" -->
<div class="nav"><a href="/"><%= mapp %></a> &gt; <a href="/class?<%= cid %>_0_1.html"><%= cname %></a> &gt; <a href="/flash?<%= id %>.html"><%= name %></a> &gt; 评论</div>
<a href="/play?<%= id %>.html">开始游戏</a>
<asp:Repeater ID="rpreplay" runat="server">
<ItemTemplate><div class="re"><%# Eval("redes") %><%# Eval("des") %> <span><%# Eval("ip1") %> <%# Eval("dtime") %></span> <a href="#re" onclick="document.getElementById('reid').value='<%# Eval("id") %>'">回复</a></div></ItemTemplate>
</asp:Repeater>
<div class="pager"><%= PgNo %></div>
<form id="re" action="/replaya.aspx" method="post">
<input type="hidden" name="id" value="<%= id %>" /><input type="hidden" name="reid" id="reid" value="0" />
<textarea name="des" rows="4" cols="60"></textarea><br />
验证码 <input type="text" name="code" size="6" /> <img src="/GetCode.aspx" alt="验证码" />
<input type="submit" value="发表评论" />
</form>
<div class="box"><h2>同类游戏</h2>
<asp:Repeater ID="rp0" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<%= JsStr %>
<!--# include virtual="/inc/links.html" -->
<!--# include virtual="/inc/foot.html" -->
</body>
</html>
