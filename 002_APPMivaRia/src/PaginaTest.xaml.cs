/*
 * Test page that, with its navigation and status bars hidden, reseeds the local SQLite table
 * Cls_ConsultaIncidencia with two sample rows and then runs a grouped incidence query over it and
 * Cls_Item. This runs when the page is built and again on each button click, and a picker index
 * change makes the element super visible.
 */
using APP_MivaRia.Clases;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APP_MivaRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaginaTest : ContentPage
    {

        public PaginaTest()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false); //Elimina la linia de la parte superior de la pantalla
            DependencyService.Get<Interficies.IStatusBar>().HideStatusBar();

            // Not awaited, so the constructor returns before the connection opens and the queries
            // finish.
            AsyncTest();
        }

        public async void AsyncTest(){
            await Clases.ConexionSqlite.UtilsSQLite.AbreConexion();

            // The WHERE 1=1 clears every row, so repeated runs always start from the same two
            // inserted rows.
            await Clases.ConexionSqlite.UtilsSQLite.conexionBBDD.ExecutaQuerrySinRetorno("DELETE FROM Cls_ConsultaIncidencia WHERE 1=1");
            await Clases.ConexionSqlite.UtilsSQLite.conexionBBDD.ExecutaQuerrySinRetorno("INSERT INTO Cls_ConsultaIncidencia (Pla_Cod,Cap_Cod,Item_Cod,Inc_Fecha) VALUES ('1','1',1,'10/10/10')");
            await Clases.ConexionSqlite.UtilsSQLite.conexionBBDD.ExecutaQuerrySinRetorno("INSERT INTO Cls_ConsultaIncidencia (Pla_Cod,Cap_Cod,Item_Cod,Inc_Fecha) VALUES ('1','2',1,'20/10/10')");

            try
            {
                // Both seed rows share Pla_Cod '1', so the first SELECT groups them into one row
                // with NumIncidencias 2. The second SELECT counts, per plan, the Cls_Item rows
                // whose Incidencia_Tipo is not -1, with 1 as Tipo_Cap.
                string sSql = "SELECT con1.Pla_Cod as PlaCap_Cod , con1.Pla_Desc as PlaCap_Desc, COUNT(con1.Pla_Cod) as NumIncidencias, con1.stc_cod as Tipo_Cap " +
            "FROM Cls_ConsultaIncidencia as con1 " +
            "GROUP BY con1.Pla_Cod " +
            "UNION " +
            "SELECT con2.Pla_Cod as PlaCap_Cod , (SELECT t1.Pla_Desc FROM Cls_TareasPlanes as t1 WHERE t1.Pla_Cod = con2.Pla_Cod) as PlaCap_Desc, COUNT(con2.Pla_Cod) as NumIncidencias, 1 " +
            "FROM Cls_Item as con2 " +
            "WHERE NOT con2.Incidencia_Tipo = -1  " +
            "GROUP BY con2.Pla_Cod"; 

                await Clases.ConexionSqlite.UtilsSQLite.conexionBBDD.DevuelveIncidenciasPlaCap(sSql);
            }
            catch (Exception)
            {
            }
        }

        private void Controlcustompicker_OnIndexChanged(object sender, EventArgs e)
        {
            super.IsVisible = true;
        }

        public void OnFavoriteSwipeItemInvoked(object sender, EventArgs e)
        {
        }

        public void OnDeleteSwipeItemInvoked(object sender, EventArgs e)
        {
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            AsyncTest();
        }
    }
}
