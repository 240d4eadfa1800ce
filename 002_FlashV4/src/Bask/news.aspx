<%@ Page Language="C#" Inherits="FlashV4.Bask.FList" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>游戏列表</title>
<script type="text/javascript">function OnSub(n) { document.getElementById('linkHtml').value = n; document.getElementById('form1').submit(); }</script>
</head>
<body>
<form id="form1" runat="server">
<input type="hidden" name="linkHtml" id="linkHtml" value="" />
<table>
<tr><td>类别：</td><td><asp:DropDownList ID="kid" runat="server" DataTextField="name" DataValueField="id" /></td></tr>
<tr><td>编号：</td><td><asp:TextBox ID="id" runat="server" /></td></tr>
<tr><td>名称：</td><td><asp:TextBox ID="name" runat="server" Columns="40" /></td></tr>
<tr><td>地址：</td><td><asp:TextBox ID="url" runat="server" Columns="60" /></td></tr>
<tr><td></td><td><asp:Button ID="Button1" runat="server" Text="搜索" OnClick="Button1_Click" /> <asp:Button ID="Button2" runat="server" Text="保存" OnClick="Button2_Click" /> <asp:Button ID="Button3" runat="server" Text="添加" OnClick="Button3_Click" /></td></tr>
</table>
<table>
<tr><th>序号</th><th>编号</th><th>类别</th><th>名称</th><th>地址</th><th>操作</th></tr>
<asp:Repeater ID="rplist" runat="server"><ItemTemplate>
<tr><td><%# k++ %></td><td><%# Eval("id") %></td><td><%# Eval("kid") %></td><td><a href="FlistADM.aspx?id=<%# Eval("id") %>"><%# Eval("name") %></a></td><td><%# Eval("url") %></td>
<td><asp:LinkButton ID="lbtnMod" runat="server" CommandArgument='<%# Eval("id") %>' OnClick="lbtn_mod">修改</asp:LinkButton>
<asp:LinkButton ID="lbtnDel" runat="server" CommandArgument='<%# Eval("id") %>' OnClick="lbtn_del">删除</asp:LinkButton></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<div class="pager"><%=PgNo %> <%=PgEm %></div>
</form>
<%=JsStr %>
</body>
</html>
