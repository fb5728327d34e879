<%@ Page Language="C#" Inherits="IxneRel.Data.OleDbClient" %>
<%@ Import Namespace="IxneRel" %>
<!DOCTYPE html>
<html>
<head><title><%= Configuration["title"] %></title></head>
<body>
<h1><%= Configuration["title"] %></h1>
<div><%= Articles.ShowMenu() %></div>
<% if (Request.QueryString["id"] != null) { Articles category = new Articles(this, Request.QueryString["id"]); %>
<h2><%= category.Title %></h2>
<p><%= category.Path %></p>
<% } %>
<div><%= Articles.ShowLinks(0) %> <%= Articles.ShowLinks(1) %></div>
</body>
</html>
