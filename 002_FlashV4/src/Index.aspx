<%@ Page Language="C#" Inherits="FlashV4.Index" %>
<html><head runat="server"><title>$title</title></head><body>
<asp:Repeater ID="rpb1" runat="server"><ItemTemplate><a href="/flash?<%# Eval("id") %>.html"><%# Eval("name") %></a></ItemTemplate></asp:Repeater>
</body></html>
