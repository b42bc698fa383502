select name as sqlname from {dbtable} where id = {dbid}
