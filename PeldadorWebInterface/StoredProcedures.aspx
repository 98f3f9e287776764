<%@ Page Language="C#" Inherits="WebServicePage" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        Serve("StoredProcedures", "Stored_Procedure");
    }
</script>
