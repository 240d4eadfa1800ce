<%@ Page Language="C#" Inherits="FlashV4.GetCode" %>
