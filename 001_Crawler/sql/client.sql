-- The crawler client's schema: hosts, their settings and the URL queue, with the functions the
-- client calls by name. url.status is the client's UrlState: 0 queued, 1 scheduled,
-- 2 downloaded, 3 failed, 4 skipped, 5 pending; url.priority its Priority: 0 high, 1 normal.

CREATE TABLE IF NOT EXISTS hosts (
	id serial PRIMARY KEY,
	host text NOT NULL UNIQUE,
	pending integer NOT NULL DEFAULT 1
);

-- HostSettings as BinaryFormatter bytes; a host without a row has the default settings.
CREATE TABLE IF NOT EXISTS host_settings (
	host text PRIMARY KEY,
	settings bytea NOT NULL
);

CREATE TABLE IF NOT EXISTS urls (
	id serial PRIMARY KEY,
	url text NOT NULL UNIQUE,
	referer_id integer REFERENCES urls (id),
	host_id integer REFERENCES hosts (id),
	priority integer NOT NULL,
	status integer NOT NULL,
	attempts integer NOT NULL DEFAULT 0,
	http_status integer
);

-- CREATE OR REPLACE cannot change the result columns of a function loaded before.
DROP FUNCTION IF EXISTS listQueuedHosts(), FindOrCreateHost(text);

CREATE OR REPLACE FUNCTION listQueuedHosts() RETURNS TABLE (id integer, host text, pending integer) AS $$
	SELECT h.id, h.host, h.pending FROM hosts h
	WHERE EXISTS (SELECT 1 FROM urls u WHERE u.host_id = h.id AND u.status IN (0, 1, 5))
	ORDER BY h.id
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION GetHostSettings(host text) RETURNS TABLE (settings bytea) AS $$
	SELECT s.settings FROM host_settings s WHERE s.host = $1
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION SetHostSettings(host text, settings bytea) RETURNS void AS $$
	INSERT INTO host_settings (host, settings) VALUES ($1, $2)
	ON CONFLICT (host) DO UPDATE SET settings = EXCLUDED.settings
$$ LANGUAGE sql;

-- existing is 1 when the host was already there, 0 when this call created it.
CREATE OR REPLACE FUNCTION FindOrCreateHost(host text) RETURNS TABLE (id integer, existing integer, pending integer) AS $$
	WITH found AS (SELECT h.id, h.pending FROM hosts h WHERE h.host = $1),
	created AS (
		INSERT INTO hosts (host) SELECT $1 WHERE NOT EXISTS (SELECT 1 FROM found)
		RETURNING hosts.id, hosts.pending)
	SELECT f.id, 1, f.pending FROM found f UNION ALL SELECT c.id, 0, c.pending FROM created c
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION FindHost(host text) RETURNS TABLE (id integer, pending integer) AS $$
	SELECT h.id, h.pending FROM hosts h WHERE h.host = $1
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION UpdateHost(id integer, pending integer) RETURNS void AS $$
	UPDATE hosts SET pending = $2 WHERE hosts.id = $1
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION GetUrlById(id integer) RETURNS TABLE (url text, host_id integer, priority integer) AS $$
	SELECT u.url, u.host_id, u.priority FROM urls u WHERE u.id = $1
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION GetUrlId(url text) RETURNS TABLE (id integer, host_id integer, priority integer) AS $$
	SELECT u.id, u.host_id, u.priority FROM urls u WHERE u.url = $1
$$ LANGUAGE sql;

-- Queued and scheduled URLs per host and priority; scheduling is reset when the client starts.
CREATE OR REPLACE FUNCTION ListQueueSizes() RETURNS TABLE (host_id integer, priority integer, queuesize integer) AS $$
	SELECT u.host_id, u.priority, count(*)::integer FROM urls u
	WHERE u.status IN (0, 1) GROUP BY u.host_id, u.priority
$$ LANGUAGE sql;

-- Returns the URL's id; a URL already there keeps its row.
CREATE OR REPLACE FUNCTION Enqueue(url text, referer_id integer, host_id integer, priority integer, status integer)
RETURNS integer AS $$
	INSERT INTO urls (url, referer_id, host_id, priority, status) VALUES ($1, $2, $3, $4, $5)
	ON CONFLICT (url) DO UPDATE SET url = EXCLUDED.url
	RETURNING urls.id
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION MarkDownloaded(id integer, status integer) RETURNS void AS $$
	UPDATE urls SET status = 2, http_status = $2 WHERE urls.id = $1
$$ LANGUAGE sql;

-- A failed attempt puts the URL back in the queue; returns the attempts so far.
CREATE OR REPLACE FUNCTION IncAttempts(id integer, status integer) RETURNS integer AS $$
	UPDATE urls SET attempts = attempts + 1, status = 0, http_status = $2 WHERE urls.id = $1
	RETURNING urls.attempts
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION MarkFailed(id integer, status integer) RETURNS void AS $$
	UPDATE urls SET status = 3, http_status = $2 WHERE urls.id = $1
$$ LANGUAGE sql;

-- Failed URLs of one host, or of every host when host_id is NULL, go back to the queue.
CREATE OR REPLACE FUNCTION RetryFailed(host_id integer) RETURNS void AS $$
	UPDATE urls SET status = 0, attempts = 0 WHERE urls.status = 3 AND ($1 IS NULL OR urls.host_id = $1)
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION MarkQueued(id integer) RETURNS void AS $$
	UPDATE urls SET status = 0 WHERE urls.id = $1
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION MarkSkipped(id integer) RETURNS void AS $$
	UPDATE urls SET status = 4 WHERE urls.id = $1
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION ListPendingUrls(hostId integer) RETURNS TABLE (id integer, url text, priority integer) AS $$
	SELECT u.id, u.url, u.priority FROM urls u WHERE u.host_id = $1 AND u.status = 5 ORDER BY u.id
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION ListSkippedUrls(hostId integer) RETURNS TABLE (id integer, url text, priority integer) AS $$
	SELECT u.id, u.url, u.priority FROM urls u WHERE u.host_id = $1 AND u.status = 4 ORDER BY u.id
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION ListQueuedUrls(hostId integer) RETURNS TABLE (id integer, url text, priority integer) AS $$
	SELECT u.id, u.url, u.priority FROM urls u WHERE u.host_id = $1 AND u.status = 0 ORDER BY u.id
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION ResetScheduling() RETURNS void AS $$
	UPDATE urls SET status = 0 WHERE status = 1
$$ LANGUAGE sql;

-- Marks up to count queued URLs of a host and priority scheduled and returns them with their
-- referers.
CREATE OR REPLACE FUNCTION ScheduleUrls(host_id integer, priority integer, count integer)
RETURNS TABLE (url text, referer text) AS $$
	WITH chosen AS (
		UPDATE urls SET status = 1
		WHERE urls.id IN (SELECT q.id FROM urls q WHERE q.host_id = $1 AND q.priority = $2 AND q.status = 0
			ORDER BY q.id LIMIT $3)
		RETURNING urls.id, urls.url, urls.referer_id)
	SELECT c.url, r.url FROM chosen c LEFT JOIN urls r ON r.id = c.referer_id ORDER BY c.id
$$ LANGUAGE sql;
