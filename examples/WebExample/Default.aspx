<%@ Page Language="C#" %>
<html>
<body>
	<form id="form" runat="server">
		<asp:GridView ID="grid" runat="server" DataSourceID="fruits" DataKeyNames="Id" AutoGenerateColumns="false"
			AllowPaging="true" PageSize="2" AllowSorting="true">
			<Columns>
				<asp:BoundField DataField="Id" HeaderText="Id" SortExpression="Id" />
				<asp:BoundField DataField="Name" HeaderText="Name" SortExpression="Name" />
				<asp:BoundField DataField="Price" HeaderText="Price" SortExpression="Price" DataFormatString="{0:0.00}" />
			</Columns>
		</asp:GridView>
		<be:NHibernateDataSource ID="fruits" runat="server" TypeName="WebExample.Fruit" EnablePaging="true" DefaultSortExpression="Name">
			<SelectParameters>
				<asp:QueryStringParameter Name="name" QueryStringField="name" />
			</SelectParameters>
			<ParameterExtenders>
				<be:ParameterExtender Name="name" PropertyName="Name" WhereCompareOperator="like" />
			</ParameterExtenders>
		</be:NHibernateDataSource>
	</form>
</body>
</html>
