namespace ACS800DatabaseInitializer
{
    partial class DatabaseScripts
    {
    }

   
}
