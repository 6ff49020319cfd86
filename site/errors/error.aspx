<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Exception error = Context.Items["error"] as Exception;
        message.Text = Server.HtmlEncode(error != null ? error.Message : "");
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Error</title></head>
<body>
    <h1>Error</h1>
    <p class="error"><asp:Literal ID="message" runat="server" /></p>
</body>
</html>
