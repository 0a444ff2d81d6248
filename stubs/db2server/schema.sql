-- Stands in for the database server's catalog, its debugger's server procedures and a sample schema, on
-- PostgreSQL 15. Loaded by start.sh as the superuser, psql variable u = the user (DB2SERVER_USER). Re-runnable.
--
-- syscat     the catalog views the client reads: ROUTINES, ROUTINEPARMS (upper-case names, as the server
--            folds them). A server procedure is a PostgreSQL function here: its OUT parameters are the
--            function's OUT parameters, its result set the rows it returns (see the stub DB2Command).
-- sysproc    the debugger's server procedures the client calls: session manager, unified-debugger client
--            session, routine-debugger session. Each hands its work to the engine (dbgengine) through a
--            dblink connection of its own, so that, as with the server's real engine (a process apart from
--            the caller's transaction), what they change is seen by the other connections at once.
-- dbgengine  the stand-in engine: its state (session managers, client sessions, queued requests and reports,
--            routine-debugger sessions, queued commands and reports) and the calls the debugged side makes
--            (post_report, take_request, routine_post_report, routine_take_command). Not listed in syscat.
-- :u         the sample schema (the user's own, so CURRENT SCHEMA finds it): EMPLOYEE and three procedures.
--
-- Reply of the unified-debugger procedures (UTF-8 XML in a BLOB): <dbgr_CommandReply rc="N"> with an
-- <Error> child telling the fault; recv_client_reports adds <NoReports>True|False</NoReports> (whether the
-- queue is empty after the report handed out). rc values are the client's ErrorCode: 0 OK, -20 no session
-- manager on that port (or already one there), -121 no report within the wait, -140 client not found,
-- -142 client already exists, -400 request without a client id. The routine-debugger procedures answer
-- the client's ResultCodes in return_value: 0 OK, -3 not found, -5 duplicate, 6 timeout.
-- Waits (maxWaitForReplyInMSec, the routine debugger's timeout) are in milliseconds.

\set ON_ERROR_STOP 1
SET client_min_messages = warning;

CREATE SCHEMA IF NOT EXISTS dbgengine;
CREATE EXTENSION IF NOT EXISTS dblink SCHEMA dbgengine;
GRANT USAGE ON SCHEMA dbgengine TO PUBLIC;

CREATE TABLE IF NOT EXISTS dbgengine.session_managers (
  port integer PRIMARY KEY,
  host text NOT NULL,
  idle_timeout integer NOT NULL,
  started timestamptz NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS dbgengine.clients (
  port integer NOT NULL REFERENCES dbgengine.session_managers ON DELETE CASCADE,
  client_id text NOT NULL,
  host text NOT NULL,
  started timestamptz NOT NULL DEFAULT now(),
  PRIMARY KEY (port, client_id));
CREATE TABLE IF NOT EXISTS dbgengine.client_requests (
  id bigserial PRIMARY KEY,
  port integer NOT NULL,
  client_id text NOT NULL,
  kind text NOT NULL,  -- 'request' or 'command'
  request text NOT NULL,
  xml_data bytea,
  bin_data bytea,
  queued timestamptz NOT NULL DEFAULT now(),
  FOREIGN KEY (port, client_id) REFERENCES dbgengine.clients ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS dbgengine.client_reports (
  id bigserial PRIMARY KEY,
  port integer NOT NULL,
  client_id text NOT NULL,
  xml_data bytea NOT NULL,
  bin_data bytea NOT NULL,
  queued timestamptz NOT NULL DEFAULT now(),
  FOREIGN KEY (port, client_id) REFERENCES dbgengine.clients ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS dbgengine.routine_sessions (
  session_key double precision PRIMARY KEY,
  started timestamptz NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS dbgengine.routine_commands (
  id bigserial PRIMARY KEY,
  session_key double precision NOT NULL REFERENCES dbgengine.routine_sessions ON DELETE CASCADE,
  xml_data text NOT NULL,
  bin_data bytea NOT NULL,
  queued timestamptz NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS dbgengine.routine_reports (
  id bigserial PRIMARY KEY,
  session_key double precision NOT NULL REFERENCES dbgengine.routine_sessions ON DELETE CASCADE,
  xml_data text NOT NULL,
  bin_data bytea NOT NULL,
  queued timestamptz NOT NULL DEFAULT now());

-- ---------------------------------------------------------------------------------------------------------
-- Engine
-- ---------------------------------------------------------------------------------------------------------
CREATE OR REPLACE FUNCTION dbgengine.link() RETURNS text LANGUAGE plpgsql AS $$
BEGIN
  IF NOT 'dbgengine' = ANY (coalesce(dbgengine.dblink_get_connections(), '{}')) THEN
    PERFORM dbgengine.dblink_connect('dbgengine', format('host=127.0.0.1 port=%s dbname=%s user=%s',
      current_setting('port'), current_database(), current_user));
  END IF;
  RETURN 'dbgengine';
END $$;

CREATE OR REPLACE FUNCTION dbgengine.reply(rc integer, error text DEFAULT NULL, no_reports boolean DEFAULT NULL)
RETURNS bytea LANGUAGE sql IMMUTABLE AS $$
  SELECT convert_to(xmlelement(name "dbgr_CommandReply", xmlattributes(rc AS rc),
    CASE WHEN error IS NOT NULL THEN xmlelement(name "Error", error) END,
    CASE WHEN no_reports IS NOT NULL THEN xmlelement(name "NoReports", CASE WHEN no_reports THEN 'True' ELSE 'False' END) END
  )::text, 'UTF8')
$$;

-- The client a request names: the active client of that session manager whose id it holds.
CREATE OR REPLACE FUNCTION dbgengine.client_of(p_port integer, p_request text) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT client_id FROM dbgengine.clients
  WHERE port = p_port AND client_id <> '' AND strpos(p_request, client_id) > 0
  ORDER BY length(client_id) DESC LIMIT 1
$$;

CREATE OR REPLACE FUNCTION dbgengine.run_session_manager(p_port integer, p_timeout integer)
RETURNS bytea LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM dbgengine.session_managers WHERE port = p_port) THEN
    RETURN dbgengine.reply(-20, format('A session manager already runs on port %s.', p_port));
  END IF;
  INSERT INTO dbgengine.session_managers (port, host, idle_timeout)
  VALUES (p_port, coalesce(host(inet_server_addr()), '127.0.0.1'), p_timeout);
  RETURN dbgengine.reply(0);
END $$;

CREATE OR REPLACE FUNCTION dbgengine.ping_session_manager(p_host text, p_port integer)
RETURNS bytea LANGUAGE sql AS $$
  SELECT dbgengine.reply(0) FROM dbgengine.session_managers WHERE port = p_port
$$;

CREATE OR REPLACE FUNCTION dbgengine.end_session_manager(p_host text, p_port text)
RETURNS bytea LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM dbgengine.session_managers WHERE port = p_port::integer;
  IF NOT FOUND THEN
    RETURN dbgengine.reply(-20, format('No session manager runs on port %s.', p_port));
  END IF;
  RETURN dbgengine.reply(0);
END $$;

CREATE OR REPLACE FUNCTION dbgengine.initialize_client(p_host text, p_port integer, p_request bytea)
RETURNS bytea LANGUAGE plpgsql AS $$
DECLARE
  client text := substring(convert_from(p_request, 'UTF8') FROM '^\s*<[^\s>/]+\s+[^\s=]+\s*=\s*[''"]([^''"]+)[''"]');
BEGIN
  IF client IS NULL THEN
    RETURN dbgengine.reply(-400, 'The request names no client.');
  ELSIF NOT EXISTS (SELECT 1 FROM dbgengine.session_managers WHERE port = p_port) THEN
    RETURN dbgengine.reply(-20, format('No session manager runs on port %s.', p_port));
  ELSIF EXISTS (SELECT 1 FROM dbgengine.clients WHERE port = p_port AND client_id = client) THEN
    RETURN dbgengine.reply(-142, format('Client %s already exists.', client));
  END IF;
  INSERT INTO dbgengine.clients (port, client_id, host) VALUES (p_port, client, p_host);
  RETURN dbgengine.reply(0);
END $$;

CREATE OR REPLACE FUNCTION dbgengine.recv_client_reports(p_host text, p_port integer, p_request bytea,
  OUT reply bytea, OUT xml_data bytea, OUT bin_data bytea) LANGUAGE plpgsql AS $$
DECLARE
  request text := convert_from(p_request, 'UTF8');
  client text := dbgengine.client_of(p_port, request);
  wait_ms integer := coalesce(substring(request FROM 'maxWaitForReplyInMSec\s*=\s*[''"](\d+)')::integer, 0);
  deadline timestamptz := clock_timestamp() + wait_ms * interval '1 millisecond';
BEGIN
  xml_data := '';
  bin_data := '';
  IF client IS NULL THEN
    reply := dbgengine.reply(-140, 'The request names no client of this session manager.');
    RETURN;
  END IF;
  LOOP
    DELETE FROM dbgengine.client_reports
    WHERE id = (SELECT min(id) FROM dbgengine.client_reports WHERE port = p_port AND client_id = client)
    RETURNING client_reports.xml_data, client_reports.bin_data INTO xml_data, bin_data;
    IF FOUND THEN
      reply := dbgengine.reply(0, NULL, NOT EXISTS (SELECT 1 FROM dbgengine.client_reports
                                                     WHERE port = p_port AND client_id = client));
      RETURN;
    END IF;
    EXIT WHEN clock_timestamp() >= deadline;
    PERFORM pg_sleep(0.02);
  END LOOP;
  xml_data := '';
  bin_data := '';
  reply := dbgengine.reply(-121, NULL, true);
END $$;

CREATE OR REPLACE FUNCTION dbgengine.queue_request(p_port integer, p_request bytea, p_kind text,
  p_xml_data bytea, p_bin_data bytea) RETURNS bytea LANGUAGE plpgsql AS $$
DECLARE
  request text := convert_from(p_request, 'UTF8');
  client text := dbgengine.client_of(p_port, request);
BEGIN
  IF client IS NULL THEN
    RETURN dbgengine.reply(-140, 'The request names no client of this session manager.');
  END IF;
  INSERT INTO dbgengine.client_requests (port, client_id, kind, request, xml_data, bin_data)
  VALUES (p_port, client, p_kind, request, p_xml_data, p_bin_data);
  RETURN dbgengine.reply(0);
END $$;

CREATE OR REPLACE FUNCTION dbgengine.terminate_client(p_host text, p_port integer, p_request bytea)
RETURNS bytea LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM dbgengine.clients
  WHERE port = p_port AND client_id = dbgengine.client_of(p_port, convert_from(p_request, 'UTF8'));
  IF NOT FOUND THEN
    RETURN dbgengine.reply(-140, 'The request names no client of this session manager.');
  END IF;
  RETURN dbgengine.reply(0);
END $$;

CREATE OR REPLACE FUNCTION dbgengine.routine_init_session(p_key double precision) RETURNS integer
LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO dbgengine.routine_sessions (session_key) VALUES (p_key) ON CONFLICT DO NOTHING;
  RETURN CASE WHEN FOUND THEN 0 ELSE -5 END;
END $$;

CREATE OR REPLACE FUNCTION dbgengine.routine_send(p_key double precision, p_xml_data text, p_bin_data bytea)
RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM dbgengine.routine_sessions WHERE session_key = p_key) THEN
    RETURN -3;
  END IF;
  INSERT INTO dbgengine.routine_commands (session_key, xml_data, bin_data)
  VALUES (p_key, coalesce(p_xml_data, ''), coalesce(p_bin_data, ''));
  RETURN 0;
END $$;

CREATE OR REPLACE FUNCTION dbgengine.routine_get_report(p_key double precision, p_timeout integer,
  OUT xml_data text, OUT bin_data bytea, OUT messages integer, OUT return_value integer) LANGUAGE plpgsql AS $$
DECLARE
  deadline timestamptz := clock_timestamp() + coalesce(p_timeout, 0) * interval '1 millisecond';
BEGIN
  xml_data := '';
  bin_data := '';
  messages := 0;
  IF NOT EXISTS (SELECT 1 FROM dbgengine.routine_sessions WHERE session_key = p_key) THEN
    return_value := -3;
    RETURN;
  END IF;
  LOOP
    DELETE FROM dbgengine.routine_reports
    WHERE id = (SELECT min(id) FROM dbgengine.routine_reports WHERE session_key = p_key)
    RETURNING routine_reports.xml_data, routine_reports.bin_data INTO xml_data, bin_data;
    IF FOUND THEN
      SELECT count(*) INTO messages FROM dbgengine.routine_reports WHERE session_key = p_key;
      return_value := 0;
      RETURN;
    END IF;
    EXIT WHEN clock_timestamp() >= deadline;
    PERFORM pg_sleep(0.02);
  END LOOP;
  xml_data := '';
  bin_data := '';
  return_value := 6;
END $$;

CREATE OR REPLACE FUNCTION dbgengine.routine_kill_session(p_key double precision) RETURNS integer
LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM dbgengine.routine_sessions WHERE session_key = p_key;
  RETURN CASE WHEN FOUND THEN 0 ELSE -3 END;
END $$;

-- The debugged side (the routine running under the debugger) reaches the engine through these.
CREATE OR REPLACE FUNCTION dbgengine.post_report(p_port integer, p_client_id text, p_xml_data bytea,
  p_bin_data bytea DEFAULT '') RETURNS bigint LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  INSERT INTO dbgengine.client_reports (port, client_id, xml_data, bin_data)
  VALUES (p_port, p_client_id, p_xml_data, coalesce(p_bin_data, '')) RETURNING id
$$;

CREATE OR REPLACE FUNCTION dbgengine.take_request(p_port integer, p_client_id text,
  OUT kind text, OUT request text, OUT xml_data bytea, OUT bin_data bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  DELETE FROM dbgengine.client_requests
  WHERE id = (SELECT min(id) FROM dbgengine.client_requests WHERE port = p_port AND client_id = p_client_id)
  RETURNING kind, request, xml_data, bin_data
$$;

CREATE OR REPLACE FUNCTION dbgengine.routine_post_report(p_key double precision, p_xml_data text,
  p_bin_data bytea DEFAULT '') RETURNS bigint LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  INSERT INTO dbgengine.routine_reports (session_key, xml_data, bin_data)
  VALUES (p_key, p_xml_data, coalesce(p_bin_data, '')) RETURNING id
$$;

CREATE OR REPLACE FUNCTION dbgengine.routine_take_command(p_key double precision, OUT xml_data text, OUT bin_data bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  DELETE FROM dbgengine.routine_commands
  WHERE id = (SELECT min(id) FROM dbgengine.routine_commands WHERE session_key = p_key)
  RETURNING xml_data, bin_data
$$;

-- ---------------------------------------------------------------------------------------------------------
-- The debugger's server procedures (called by the client; each runs its engine call through dblink)
-- ---------------------------------------------------------------------------------------------------------
CREATE SCHEMA IF NOT EXISTS sysproc;
GRANT USAGE ON SCHEMA sysproc TO PUBLIC;

CREATE OR REPLACE FUNCTION sysproc.run_session_manager(port integer, timeout integer, OUT result bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.run_session_manager(%L, %L)', port, timeout)) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.ping_session_manager(groupname text, username integer, OUT result bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.ping_session_manager(%L, %L)', groupname, username)) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.lookup_session_manager(OUT groupname text, OUT username integer)
LANGUAGE plpgsql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
BEGIN
  SELECT h, p INTO groupname, username
  FROM dblink(link(), 'SELECT host, port FROM dbgengine.session_managers ORDER BY started DESC LIMIT 1') AS t(h text, p integer);
  IF NOT FOUND THEN
    RAISE EXCEPTION 'No session manager is running.' USING ERRCODE = 'no_data_found';
  END IF;
END $$;

CREATE OR REPLACE FUNCTION sysproc.end_session_manager(groupname text, username text, OUT result bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.end_session_manager(%L, %L)', groupname, username)) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.initialize_client(host text, port integer, request bytea, OUT reply bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.initialize_client(%L, %L, %L)', host, port, request)) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.recv_client_reports(host text, port integer, request bytea,
  OUT reply bytea, OUT xml_data bytea, OUT bin_data bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT * FROM dblink(link(), format('SELECT * FROM dbgengine.recv_client_reports(%L, %L, %L)', host, port, request))
    AS t(reply bytea, xml_data bytea, bin_data bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.send_client_commands(host text, port integer, request bytea, xml_data bytea,
  bin_data bytea, OUT reply bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.queue_request(%L, %L, %L, %L, %L)',
    port, request, 'command', xml_data, bin_data)) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.send_client_requests(host text, port integer, request bytea, OUT reply bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.queue_request(%L, %L, %L, NULL, NULL)',
    port, request, 'request')) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.terminate_client(host text, port integer, request bytea, OUT reply bytea)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.terminate_client(%L, %L, %L)', host, port, request)) AS t(r bytea)
$$;

CREATE OR REPLACE FUNCTION sysproc.psm_init_session(session_key double precision, OUT return_value integer)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.routine_init_session(%L)', session_key)) AS t(r integer)
$$;

CREATE OR REPLACE FUNCTION sysproc.psm_send(session_key double precision, xml_data text, bin_data bytea,
  OUT return_value integer)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.routine_send(%L, %L, %L)', session_key, xml_data, bin_data))
    AS t(r integer)
$$;

CREATE OR REPLACE FUNCTION sysproc.psm_get_report(session_key double precision, timeout integer,
  OUT xml_data text, OUT bin_data bytea, OUT messages integer, OUT return_value integer)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT * FROM dblink(link(), format('SELECT * FROM dbgengine.routine_get_report(%L, %L)', session_key, timeout))
    AS t(xml_data text, bin_data bytea, messages integer, return_value integer)
$$;

CREATE OR REPLACE FUNCTION sysproc.psm_kill_session(session_key double precision, OUT return_value integer)
LANGUAGE sql SECURITY DEFINER SET search_path = dbgengine, pg_temp AS $$
  SELECT r FROM dblink(link(), format('SELECT dbgengine.routine_kill_session(%L)', session_key)) AS t(r integer)
$$;

-- ---------------------------------------------------------------------------------------------------------
-- Catalog
-- ---------------------------------------------------------------------------------------------------------
CREATE SCHEMA IF NOT EXISTS syscat;
GRANT USAGE ON SCHEMA syscat TO PUBLIC;

CREATE OR REPLACE FUNCTION syscat.typename(t oid) RETURNS varchar LANGUAGE sql STABLE AS $$
  SELECT CASE typname WHEN 'int2' THEN 'SMALLINT' WHEN 'int4' THEN 'INTEGER' WHEN 'int8' THEN 'BIGINT'
    WHEN 'float4' THEN 'REAL' WHEN 'float8' THEN 'DOUBLE' WHEN 'numeric' THEN 'DECIMAL' WHEN 'bpchar' THEN 'CHARACTER'
    WHEN 'varchar' THEN 'VARCHAR' WHEN 'text' THEN 'CLOB' WHEN 'bytea' THEN 'BLOB' WHEN 'bool' THEN 'BOOLEAN'
    ELSE upper(typname) END
  FROM pg_type WHERE oid = t
$$;

DROP VIEW IF EXISTS syscat.routineparms;
DROP VIEW IF EXISTS syscat.routines;
CREATE VIEW syscat.routines AS
SELECT upper(n.nspname)::varchar(128) AS routineschema,
       upper(p.proname)::varchar(128) AS routinename,
       (upper(p.proname) || '_' || p.oid)::varchar(128) AS specificname,
       'P'::char(1) AS routinetype,
       upper(l.lanname)::varchar(8) AS language,
       (SELECT count(*) FROM unnest(p.proargmodes) AS m WHERE m <> 't')::smallint
         + CASE WHEN p.proargmodes IS NULL THEN p.pronargs ELSE 0 END::smallint AS parm_count,
       (CASE WHEN p.proretset THEN 1 ELSE 0 END)::smallint AS result_sets,
       pg_get_functiondef(p.oid) AS text
FROM pg_proc p
JOIN pg_namespace n ON n.oid = p.pronamespace
JOIN pg_language l ON l.oid = p.prolang
WHERE p.prokind IN ('f', 'p')
  AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'syscat', 'dbgengine') AND n.nspname NOT LIKE 'pg\_%';

CREATE VIEW syscat.routineparms AS
SELECT upper(n.nspname)::varchar(128) AS routineschema,
       upper(p.proname)::varchar(128) AS routinename,
       (upper(p.proname) || '_' || p.oid)::varchar(128) AS specificname,
       upper(coalesce(a.name, ''))::varchar(128) AS parmname,
       a.ordinal::smallint AS ordinal,
       (CASE a.mode WHEN 'o' THEN 'O' WHEN 'b' THEN 'B' ELSE 'P' END)::char(1) AS rowtype,
       syscat.typename(a.type) AS typename
FROM pg_proc p
JOIN pg_namespace n ON n.oid = p.pronamespace
CROSS JOIN LATERAL unnest(coalesce(p.proallargtypes, p.proargtypes::oid[]),
                          coalesce(p.proargmodes, array_fill('i'::"char", ARRAY[p.pronargs])),
                          coalesce(p.proargnames, array_fill(''::text, ARRAY[p.pronargs])))
  WITH ORDINALITY AS a(type, mode, name, ordinal)
WHERE p.prokind IN ('f', 'p') AND a.mode <> 't'
  AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'syscat', 'dbgengine') AND n.nspname NOT LIKE 'pg\_%';

GRANT SELECT ON syscat.routines, syscat.routineparms TO PUBLIC;

-- ---------------------------------------------------------------------------------------------------------
-- Sample schema (the user's own)
-- ---------------------------------------------------------------------------------------------------------
CREATE SCHEMA IF NOT EXISTS :"u" AUTHORIZATION :"u";
SET ROLE :"u";
SET search_path = :"u";

CREATE TABLE IF NOT EXISTS employee (
  empno varchar(6) PRIMARY KEY,
  firstname varchar(12) NOT NULL,
  lastname varchar(15) NOT NULL,
  workdept varchar(3) NOT NULL,
  salary numeric(9,2) NOT NULL);
INSERT INTO employee VALUES
  ('000010', 'CHRISTINE', 'HAAS', 'A00', 152750.00),
  ('000020', 'MICHAEL', 'THOMPSON', 'B01', 94250.00),
  ('000030', 'SALLY', 'KWAN', 'C01', 98250.00),
  ('000130', 'DELORES', 'QUINTANA', 'C01', 73800.00),
  ('000140', 'HEATHER', 'NICHOLLS', 'C01', 68420.00)
ON CONFLICT DO NOTHING;

-- Result set: the employees of a department.
CREATE OR REPLACE FUNCTION employees_of(dept varchar)
RETURNS TABLE (empno varchar, firstname varchar, lastname varchar, salary numeric) LANGUAGE plpgsql AS $$
BEGIN
  RETURN QUERY
    SELECT e.empno, e.firstname, e.lastname, e.salary
    FROM employee e
    WHERE e.workdept = dept
    ORDER BY e.empno;
END $$;

-- OUT parameters: head count and total salary of a department.
CREATE OR REPLACE FUNCTION dept_stats(dept varchar, OUT headcount integer, OUT total_salary numeric)
LANGUAGE plpgsql AS $$
BEGIN
  SELECT count(*), coalesce(sum(salary), 0)
  INTO headcount, total_salary
  FROM employee
  WHERE workdept = dept;
END $$;

-- Changes data; INOUT and OUT parameters and a return status (0 done, 1 no such employee).
CREATE OR REPLACE FUNCTION raise_salary(empno_in varchar, INOUT percent numeric, OUT new_salary numeric,
  OUT return_value integer) LANGUAGE plpgsql AS $$
BEGIN
  UPDATE employee SET salary = round(salary * (1 + percent / 100), 2)
  WHERE empno = empno_in
  RETURNING salary INTO new_salary;
  IF NOT FOUND THEN
    return_value := 1;
    RETURN;
  END IF;
  return_value := 0;
END $$;

RESET ROLE;
