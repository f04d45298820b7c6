-- Procedimiento que llama S_ConsultasGenericas.BuscarCualquierColumna con la columna "Cualquiera":
-- devuelve las filas de @tabla en las que cualquier columna contiene @buscarTermino, con las condiciones
-- de @vigente y @filtrosAdicionales, 200 como mucho si @top200 = 1, en el orden de @orderBy,
-- ejecutado como @ejecutarCOMO ("execute as user = '...'") cuando viene.
create procedure BuscarCualquierColumna
    @buscarTermino varchar(max),
    @tabla varchar(256),
    @vigente varchar(max),
    @filtrosAdicionales varchar(max),
    @top200 bit,
    @orderBy varchar(max),
    @ejecutarCOMO varchar(max)
as
begin
    declare @condicion nvarchar(max), @sql nvarchar(max)

    select @condicion = isnull(@condicion + ' or ', '')
        + 'cast(' + quotename(c.name) + ' as nvarchar(max)) like ''%'' + @termino + ''%'''
    from sys.columns c
    where c.object_id = object_id(@tabla)

    set @sql = isnull(@ejecutarCOMO, '') + ' select ' + case when @top200 = 1 then 'top 200 ' else '' end
        + '* from ' + @tabla + ' where (' + isnull(@condicion, '1=0') + ')'
        + isnull(@vigente, '') + isnull(@filtrosAdicionales, '') + isnull(@orderBy, '')
        + case when isnull(@ejecutarCOMO, '') <> '' then ' revert' else '' end

    exec sp_executesql @sql, N'@termino nvarchar(max)', @termino = @buscarTermino
end
