<%@ Page Language="C#" Inherits="WebServicePage" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        Serve("Queries", "Query");
    }
</script>
