<%@ Page Language="C#" Inherits="FlashV4.Index" %>
<html>
<head runat="server">
<title>$title</title>
<!--# include virtual="/inc/head.html" -->
</head>
<body>
<!--# include virtual="/inc/top.html" -->
<!--# include virtual="/adv/idx1.html" -->
<h1><%=mapp %></h1>
<div class="box"><h2>推荐游戏</h2>
<asp:Repeater ID="rpl1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpl2" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpl3" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>最新游戏</h2>
<asp:Repeater ID="rpb1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpb11" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>最新游戏</h2>
<asp:Repeater ID="rpb2" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpb21" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>最新游戏</h2>
<asp:Repeater ID="rpb3" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpb31" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<!--# include virtual="/adv/idx2.html" -->
<div class="box"><h2>热门游戏</h2>
<asp:Repeater ID="rpc1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpc11" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>热门游戏</h2>
<asp:Repeater ID="rpc2" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpc21" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>热门游戏</h2>
<asp:Repeater ID="rpc3" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpc31" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>精选游戏</h2>
<asp:Repeater ID="rpd1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpd11" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>精选游戏</h2>
<asp:Repeater ID="rpd2" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpd21" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>精选游戏</h2>
<asp:Repeater ID="rpd3" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpd31" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>热门专题</h2>
<asp:Repeater ID="rphot" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rphot1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>排行榜</h2>
<asp:Repeater ID="rpr1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpr2" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpr3" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rprn" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<div class="box"><h2>专题列表</h2>
<asp:Repeater ID="rpj1" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpj2" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rpj3" runat="server">
<ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><img src="<%# Eval("url1") %>" alt="<%# Eval("name") %>" /><%# Eval("name") %></a></ItemTemplate>
</asp:Repeater>
</div>
<!--# include virtual="/adv/idx3.html" -->
<!--# include virtual="/inc/links.html" -->
<!--# include virtual="/inc/foot.html" -->
</body>
</html>
